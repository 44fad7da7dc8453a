/*
 * Registers an Entity Framework 6 configuration that maps the Npgsql invariant name to its
 * provider factory and services and makes Npgsql the default connection factory. EnsureRegistered
 * installs it process-wide at most once unless forced.
 */
using System;
using System.Data.Entity;

namespace Common.Data.PostgreSQL.Internal
{
    public sealed class PgDbConfiguration : DbConfiguration
    {
        private const string ProviderName = "Npgsql";
        /// <summary>
        /// Null means not yet attempted, true means registered and false means failed. After a
        /// failure, later calls return quietly unless force is passed.
        /// </summary>
        private static bool? m_registrationState;

        public PgDbConfiguration()
        {
            SetProviderFactory(ProviderName, Npgsql.NpgsqlFactory.Instance);
            SetProviderServices(ProviderName, Npgsql.NpgsqlServices.Instance);
            SetDefaultConnectionFactory(new Npgsql.NpgsqlConnectionFactory());
        }

        internal static void EnsureRegistered(bool force = false)
        {
            if (force)
            {
                m_registrationState = null;
            }

            if (m_registrationState != null)
            {
                return;
            }

            try
            {
                DbConfiguration.SetConfiguration(new PgDbConfiguration());
                m_registrationState = true;
            }
            catch (Exception e)
            {
                m_registrationState = false;

                throw new Exception("Please restart the application to change database providers.", e);
            }
        }
    }
}

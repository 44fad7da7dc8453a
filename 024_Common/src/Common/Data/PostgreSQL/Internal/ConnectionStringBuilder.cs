/*
 * Produces the Npgsql connection string from the suite's PostgreSQL settings and caches it.
 * Construct loads the settings on its first call and hooks their PropertyChanged event, so any
 * property change clears the cache. It then fills an NpgsqlConnectionStringBuilder, substituting
 * defaults for an empty host, a missing catalog and a missing user name. ConnectionString returns
 * the cached value or builds it, while NewConnectionString always rebuilds.
 */
using Common.Config.Suite;
using Common.SuiteTools;
using System.ComponentModel;
using System.Data.Common;

namespace Common.Data.PostgreSQL.Internal
{
    internal static class ConnectionStringBuilder
    {
        public const string MaintenanceDatabase = "postgres";
        public const string TemplateDatabase = "template0";

        private static PostgreSQLSettings? m_settings = null;
        private static string? m_connectionString;

        /// <summary>
        /// Construct also writes the cache itself, so this assignment and the one inside Construct
        /// store the same string.
        /// </summary>
        public static string ConnectionString => m_connectionString ?? (m_connectionString = Construct());

        public static string NewConnectionString
        {
            get
            {
                // After the rebuild, Construct stores the fresh string back in the cache, so later
                // ConnectionString reads return it.
                m_connectionString = null;

                return Construct();
            }
        }

        private static string Construct()
        {
            // The settings are fetched and subscribed to only once; later calls reuse the same
            // settings object and its single event handler.
            if (m_settings == null)
            {
                m_settings = SuiteProps.GetSetting<SuiteSettings>().DatabaseSettings.PostgreSQLSettings;
                m_settings.PropertyChanged += OnDatabaseSettingsPropertyChanged;
            }

            // IntegratedSecurity is on exactly when the user name is null or empty. Any SSL mode
            // other than Prefer or Require becomes Disable.
            var npgsqlBuilder = new Npgsql.NpgsqlConnectionStringBuilder
            {
                Host = NormalizeHost(m_settings.ConnectAddress),
                Port = m_settings.ConnectPort,
                Database = m_settings.Catalog ?? "SelviTixDB",
                IntegratedSecurity = string.IsNullOrEmpty(m_settings.UserName),
                TrustServerCertificate = m_settings.TrustServerCertificate,
                SslMode = ToNpgsqlSslMode(m_settings.SSLMode),
            };

            if (!string.IsNullOrEmpty(m_settings.UserName))
            {
                npgsqlBuilder.Username = m_settings.UserName;
                npgsqlBuilder.Password = m_settings.Password ?? string.Empty;
            }
            else if (npgsqlBuilder.IntegratedSecurity)
            {
                npgsqlBuilder.KerberosServiceName ??= "POSTGRES";
            }

            npgsqlBuilder.EntityAdminDatabase ??= MaintenanceDatabase;
            npgsqlBuilder.EntityTemplateDatabase ??= TemplateDatabase;

            m_connectionString = npgsqlBuilder.ConnectionString;

            return m_connectionString;
        }

        private static string NormalizeHost(string? address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return "localhost";
            }

            return address;
        }

        private static Npgsql.SslMode ToNpgsqlSslMode(PostgreSQLSSLMode sslMode)
        {
            return sslMode switch
            {
                PostgreSQLSSLMode.Prefer => Npgsql.SslMode.Prefer,
                PostgreSQLSSLMode.Require => Npgsql.SslMode.Require,
                _ => Npgsql.SslMode.Disable,
            };
        }

        private static void OnDatabaseSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            m_connectionString = null;
        }
    }
}

/*
 * Builds and caches the SQL Server connection string from the suite's database settings. The first
 * build fetches those settings once and subscribes to their PropertyChanged event. After that, any
 * settings change drops the cached string, and the next read of ConnectionString rebuilds it.
 * NewConnectionString always rebuilds. Settings stays null until the first build.
 */
using Common.Config.Suite;
using Common.SuiteTools;
using System.Data.SqlClient;
using System.ComponentModel;

namespace Common.Data.SQLExpress
{
    internal static class ConnectionStringBuilder
    {
        private static DatabaseSettings m_settings;
        internal static DatabaseSettings Settings => m_settings;

        private static string m_connectionString;
        /// <summary>
        /// Builds lazily. Construct also stores its result, so later reads reuse it until a
        /// settings change clears it.
        /// </summary>
        public static string ConnectionString => m_connectionString ?? (m_connectionString = Construct());
        public static string NewConnectionString 
        {
            get
            {
                m_connectionString = null;
                return Construct();
            }
        }

        private static string Construct()
         {
            // The settings object is fetched and subscribed only once, so the handler is never
            // attached twice.
            if (m_settings == null)
            {
                m_settings   = SuiteProps.GetSetting<SuiteSettings>().DatabaseSettings;
                m_settings.PropertyChanged += OnDatabaseSettingsPropertyChanged;
            }

            // A null catalog or address falls back to the built-in defaults. An empty user name
            // selects Windows integrated security.
            SqlConnectionStringBuilder sqlConnectionProps = new SqlConnectionStringBuilder
            {
                InitialCatalog          = m_settings.SqlCatalog      ?? "SelviTixDB",
                DataSource              = m_settings.SqlConnectAddress      ?? "localhost\\SQLEXPRESS",
                IntegratedSecurity      = string.IsNullOrEmpty(m_settings.SqlUserName), 
                MultipleActiveResultSets = true, // allow nested DB calls
                TrustServerCertificate  = m_settings.TrustServerCertificate
            };

            // With a user name, a SQL login is used instead, and a null password is sent as an
            // empty string.
            if (string.IsNullOrEmpty(m_settings.SqlUserName) == false)
            {
                sqlConnectionProps.UserID       = m_settings.SqlUserName;
                sqlConnectionProps.Password     = m_settings.SqlPassword ?? "";
            }

            m_connectionString = sqlConnectionProps.ToString();
             return m_connectionString;
         }

        static void OnDatabaseSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_connectionString = null;
        }
    }
}

/*
 * Holds the PostgreSQL connection fields, with the Administrator access level attribute on the
 * whole class. Every setter goes through SetProperty, so each change raises notification.
 */
using Common.Config.Attributes;
using AccessLevel = Common.Interfaces.Enums.AccessLevel;

namespace Common.Config.Suite
{
    /// <summary>
    /// Where the PostgreSQL database is and how to log on to it (integrated security when no user
    /// name is set).
    /// </summary>
    [AccessLevel(AccessLevel.Administrator, false)]
    public class PostgreSQLSettings : Settings
    {
        private string m_connectAddress;
        /// <summary>
        /// A new object starts at 5432, PostgreSQL's standard port, until a stored value replaces
        /// it.
        /// </summary>
        private int m_connectPort = 5432;
        private string m_catalog;
        private string m_userName;
        private string m_password;
        private bool m_trustServerCertificate;
        /// <summary>
        /// Not initialised, so it holds the enum's first member, Disable, until set.
        /// </summary>
        private PostgreSQLSSLMode m_sslMode;

        public string ConnectAddress
        {
            get => m_connectAddress;
            set => SetProperty(value, ref m_connectAddress);
        }

        public int ConnectPort
        {
            get => m_connectPort;
            set => SetProperty(value, ref m_connectPort);
        }

        public string Catalog
        {
            get => m_catalog;
            set => SetProperty(value, ref m_catalog);
        }

        public string UserName
        {
            get => m_userName;
            set => SetProperty(value, ref m_userName);
        }

        /// <summary>
        /// Like the SQL password in DatabaseSettings, this string carries DoNotShow and has no
        /// check or transformation here.
        /// </summary>
        [DoNotShow]
        public string Password
        {
            get => m_password;
            set => SetProperty(value, ref m_password);
        }

        public bool TrustServerCertificate
        {
            get => m_trustServerCertificate;
            set => SetProperty(value, ref m_trustServerCertificate);
        }

        public PostgreSQLSSLMode SSLMode
        {
            get => m_sslMode;
            set => SetProperty(value, ref m_sslMode);
        }
    }
}

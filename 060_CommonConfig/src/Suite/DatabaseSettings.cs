/*
 * Holds the SQL connection fields and two nested settings objects under one Administrator-level
 * class. Each scalar setter goes through SetProperty and so raises change notification. The
 * PostgreSQL and HearingBI objects instead come into being on first read and are swapped by plain
 * assignment.
 */
using Common.Config.Attributes;
using AccessLevel = Common.Interfaces.Enums.AccessLevel;

namespace Common.Config.Suite
{
    /// <summary>
    /// Where the SQL database is and how to log on to it (integrated security when no user name is
    /// set).
    /// </summary>
    [AccessLevel(AccessLevel.Administrator, false)]
    public class DatabaseSettings : Settings
    {
        private string m_sqlCatalog;
        private string m_sqlConnectAddress;
        private string m_sqlUserName;
        private string m_sqlPassword;
        private bool m_trustServerCertificate;
        private PostgreSQLSettings m_postgreSQLSettings;
        private HearingBISettings m_hearingBISettings;

        public string SqlCatalog
        {
            get => m_sqlCatalog;
            set => SetProperty(value, ref m_sqlCatalog);
        }

        public string SqlConnectAddress
        {
            get => m_sqlConnectAddress;
            set => SetProperty(value, ref m_sqlConnectAddress);
        }

        public string SqlUserName
        {
            get => m_sqlUserName;
            set => SetProperty(value, ref m_sqlUserName);
        }

        [DoNotShow]
        public string SqlPassword
        {
            get => m_sqlPassword;
            set => SetProperty(value, ref m_sqlPassword);
        }

        public bool TrustServerCertificate
        {
            get => m_trustServerCertificate;
            set => SetProperty(value, ref m_trustServerCertificate);
        }

        public PostgreSQLSettings PostgreSQLSettings
        {
            // Created on first read, so callers never get null; after null is assigned, the next
            // read makes a fresh default object.
            get => m_postgreSQLSettings ?? (m_postgreSQLSettings = new PostgreSQLSettings());
            // A direct field assignment, not SetProperty, so replacing the nested object raises no
            // property change.
            set => m_postgreSQLSettings = value;
        }

        public HearingBISettings HearingBISettings
        {
            get => m_hearingBISettings ?? (m_hearingBISettings = new HearingBISettings());
            set => m_hearingBISettings = value;
        }
    }
}

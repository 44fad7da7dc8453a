/*
 * Derives from RootSettings rather than Settings. Only IsEnabled lacks DoNotShow; the write
 * target, identifiers and endpoints all carry it. Every setter raises change notification through
 * SetProperty.
 */
using Common.Config.Attributes;

namespace Common.Config.Suite
{
    /// <summary>
    /// Whether usage telemetry is collected, where it is written (a file or the cloud service) and
    /// the keys and endpoints of that service.
    /// </summary>
    public class TelemetrySettings : RootSettings
    {
        /// <summary>
        /// Nested in the settings class, so it is named TelemetrySettings.TelemetryWriteType
        /// elsewhere.
        /// </summary>
        public enum TelemetryWriteType
        {
            File,
            Cloud
        }

        private bool m_isEnabled;
        /// <summary>
        /// An unset write type holds File, the enum's first member.
        /// </summary>
        private TelemetryWriteType m_writeType;
        private string m_applicationId;
        private string m_instrumentationKey;
        private string m_ingestionEndpoint;
        private string m_liveEndpoint;

        [Label("IsTelemetryEnabled_Desc")]
        public bool IsEnabled
        {
            get => m_isEnabled;
            set => SetProperty(value, ref m_isEnabled);
        }

        [DoNotShow]
        public TelemetryWriteType WriteType
        {
            get => m_writeType;
            set => SetProperty(value, ref m_writeType);
        }

        /// <summary>
        /// These identifiers and endpoints are plain strings, null until set, with no format check
        /// in this class.
        /// </summary>
        [DoNotShow]
        public string ApplicationId
        {
            get => m_applicationId;
            set => SetProperty(value, ref m_applicationId);
        }

        [DoNotShow]
        public string InstrumentationKey
        {
            get => m_instrumentationKey;
            set => SetProperty(value, ref m_instrumentationKey);
        }

        [DoNotShow]
        public string IngestionEndpoint
        {
            get => m_ingestionEndpoint;
            set => SetProperty(value, ref m_ingestionEndpoint);
        }

        [DoNotShow]
        public string LiveEndpoint
        {
            get => m_liveEndpoint;
            set => SetProperty(value, ref m_liveEndpoint);
        }
    }
}

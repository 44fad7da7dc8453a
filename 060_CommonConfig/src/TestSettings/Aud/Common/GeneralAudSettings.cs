using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// Settings that every audiometry test shares: the standard, the level that raises a warning,
    /// broadband EQ and the monitor and transducer settings.
    /// </summary>
    public class GeneralAudSettings : Settings
    {
        private AudStandard m_standard = CultureProps.AudStandard;
        private int m_highLevelWarningLimit = 100;
        private bool m_broadbandEqEnabled;
        private MonitorSettings m_monitorSettings;
        private TransducerSettings m_transducerSettings;

        [Label("Standard_Group")]
        [ExcludedValues(AudStandard.Undefined)]
        public AudStandard Standard
        {
            get => m_standard;
            set => SetProperty(value, ref m_standard);
        }

        /// <summary>Levels (dB) from this one up raise the high-level warning</summary>
        [Label("HighLevelWarningLimit_Desc")]
        public int HighLevelWarningLimit
        {
            get => m_highLevelWarningLimit;
            set => SetProperty(value, ref m_highLevelWarningLimit);
        }

        [Label("BroadbandEqEnabled_Desc")]
        public bool BroadbandEqEnabled
        {
            get => m_broadbandEqEnabled;
            set => SetProperty(value, ref m_broadbandEqEnabled);
        }

        [DoNotShow]
        public MonitorSettings MonitorSettings
        {
            get => m_monitorSettings ?? (m_monitorSettings = new MonitorSettings());
            set => m_monitorSettings = value;
        }

        [DoNotShow]
        public TransducerSettings TransducerSettings
        {
            get => m_transducerSettings ?? (m_transducerSettings = new TransducerSettings());
            set => m_transducerSettings = value;
        }
    }
}

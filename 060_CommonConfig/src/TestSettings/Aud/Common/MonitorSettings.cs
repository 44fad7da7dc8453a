/*
 * Three flags choose which sources reach the monitor, and three levels set how loud each is. All
 * six go through SetProperty for change notification. The hardware reference is JsonIgnore, so it
 * is neither saved nor carried over by the JSON round-trip Clone of Settings, and a clone needs it
 * set again.
 */
using Common.Config.Attributes;
using Common.Interfaces.Hardware;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// What the operator hears on the monitor (signal, masking, talk back) and at what level.
    /// </summary>
    public class MonitorSettings : Settings
    {
        private bool m_isMonitoringSignal;
        private bool m_isMonitoringMasking;
        private bool m_isMonitoringTalkBack;
        /// <summary>
        /// Signal, masking and talk back levels all start at 0 and have no range check in this
        /// class.
        /// </summary>
        private double m_signalLevel;
        private double m_maskingLevel;
        private double m_talkBackLevel;

        /// <summary>The device monitored; set by the module, not stored</summary>
        [DoNotShow]
        [JsonIgnore]
        public IHardware Hardware { get; set; }

        /// <summary>
        /// Each flag is independent of its level: switching monitoring off leaves the matching
        /// level unchanged.
        /// </summary>
        public bool IsMonitoringSignal
        {
            get => m_isMonitoringSignal;
            set => SetProperty(value, ref m_isMonitoringSignal);
        }

        public bool IsMonitoringMasking
        {
            get => m_isMonitoringMasking;
            set => SetProperty(value, ref m_isMonitoringMasking);
        }

        public bool IsMonitoringTalkBack
        {
            get => m_isMonitoringTalkBack;
            set => SetProperty(value, ref m_isMonitoringTalkBack);
        }

        public double SignalLevel
        {
            get => m_signalLevel;
            set => SetProperty(value, ref m_signalLevel);
        }

        public double MaskingLevel
        {
            get => m_maskingLevel;
            set => SetProperty(value, ref m_maskingLevel);
        }

        public double TalkBackLevel
        {
            get => m_talkBackLevel;
            set => SetProperty(value, ref m_talkBackLevel);
        }
    }
}

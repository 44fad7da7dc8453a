/*
 * Groups the live speech map's child settings (signals, view options, shown tests and percentiles)
 * and creates each one on first read if it is null, so a stored file that lacks a section still
 * yields defaults. The shown tests start from GetDefaultTests. The setters assign the field
 * directly, bypassing SetProperty.
 */
using Common.Config.TestSettings.Common;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public partial class LsmSettings : Settings
    {
        private ShownTestSettings m_shownTestSettings;

        private SignalLsmSettings m_signalLsmSettings;

        private LiveSpeechMapSettings m_liveSpeechMapSettings;

        private PercentileSettings m_percentileSettings;

        public SignalLsmSettings SignalLsmSettings
        {
            get { return m_signalLsmSettings ?? (m_signalLsmSettings = new SignalLsmSettings()); }
            set => m_signalLsmSettings = value;
        }

        public LiveSpeechMapSettings LiveSpeechMapSettings
        {
            get { return m_liveSpeechMapSettings ?? (m_liveSpeechMapSettings = new LiveSpeechMapSettings()); }
            set => m_liveSpeechMapSettings = value;
        }

        public ShownTestSettings ShownTestSettings
        {
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set => m_shownTestSettings = value;
        }

        public PercentileSettings PercentileSettings
        {
            get { return m_percentileSettings ?? (m_percentileSettings = new PercentileSettings()); }
            set => m_percentileSettings = value;
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Reading ShownTestSettings here also creates it when missing; a TestsToShow list that
            // is empty after loading is refilled with the default tests rather than left showing
            // nothing.
            if (ShownTestSettings.TestsToShow.Count == 0)
            {
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }
        }
    }
}

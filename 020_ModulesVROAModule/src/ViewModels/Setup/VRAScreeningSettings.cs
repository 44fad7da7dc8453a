/*
 * Holds the per-user settings for the VRA screening test: default signal and pulse type, stimulus
 * length, and the levels used for 1 kHz and 4 kHz. Unlike the common VRA settings, it derives from
 * Settings rather than RootSettings. Each setter goes through SetProperty, and attributes control
 * how the settings UI labels each value and which values it offers.
 */
using System;
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// The settings required for VRA Screening test
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.VROA)]
    public class VRAScreeningSettings : Settings, IVRASettings
    {
        private SignalType m_defaultSignalType = SignalType.SSM300;
        private PulseType m_defaultPulseType = PulseType.Gated;

        /// <summary>
        /// The defaults 3, 30 and 25 for stimulus length and the two levels are all among the
        /// values the UI offers for them.
        /// </summary>
        private int m_signalLength = 3;
        private int m_level1000 = 30;
        private int m_level4000 = 25;

        /// <summary>
        /// Offers only the four SSM signals; Speech, which the common settings allow, is left out.
        /// </summary>
        [Group("Default")]
        [AvailableValues(SignalType.SSM300, SignalType.SSM500, SignalType.SSM650, SignalType.SSM800)]
        [View(ViewType.ComboBox)]
        [Label("DefaultSignal_Desc")]
        public SignalType DefaultSignalType
        {
            get { return m_defaultSignalType; }
            set { SetProperty(value, ref m_defaultSignalType); }
        }

        [Group("Default")]
        [Label("DefaultPulseType_Desc")]
        [AvailableValues(PulseType.Gated, PulseType.Continuous)]
        public PulseType DefaultPulseType
        {
            get { return m_defaultPulseType; }
            set { SetProperty(value, ref m_defaultPulseType); }
        }

        [Label("VRASettingsStimulusLength")]
        [View(ViewType.Slider, 0, 5, 1, 1, false)]
        public int SignalLength
        {
            get { return m_signalLength; }
            set { SetProperty(value, ref m_signalLength); }
        }

        /// <summary>
        /// Only developers see this setting; it offers levels from 20 to 50 in steps of 5.
        /// </summary>
        [AccessLevel(Common.Interfaces.Enums.AccessLevel.Developer, false)]
        [Label("Level for 1kHz")]
        [View(ViewType.ComboBox)]
        [AvailableValues(20, 25, 30, 35, 40, 45, 50)]
        public int Level1000
        {
            get { return m_level1000; }
            set { SetProperty(value, ref m_level1000); }
        }

        /// <summary>
        /// Same choices and access as Level1000, but with a lower default of 25.
        /// </summary>
        [AccessLevel(Common.Interfaces.Enums.AccessLevel.Developer, false)]
        [Label("Level for 4kHz")]
        [View(ViewType.ComboBox)]
        [AvailableValues(20, 25, 30, 35, 40, 45, 50)]
        public int Level4000
        {
            get { return m_level4000; }
            set { SetProperty(value, ref m_level4000); }
        }
    }
}

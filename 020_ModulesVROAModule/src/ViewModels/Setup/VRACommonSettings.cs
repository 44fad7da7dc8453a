/*
 * Holds the per-user VRA settings shared by all tests: default output, signal and pulse, scoring
 * options, remote presentation, monitor camera, and nested screen, speech material and aux control
 * settings. Attributes tell the settings UI how to group, label and limit each value, and
 * DoNotShow hides values that code still reads. Each scalar setter goes through SetProperty, and
 * VROAViewModel listens for changes to IsLocalPresentation, ControlPortNumber, EnableIPBroadcast
 * and MonitorCamera. It uses them to start, stop or restart its remote server and IP broadcaster,
 * or to refresh whether live video is available. The three nested settings objects are created on
 * first read.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Modules.VROAModule.Base;
using Modules.VROA.AUXControl;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// The common settings for VRA
    /// </summary>
    [UserSpecific]
    [SettingFlags(ModuleId.VROA)]
    public class VRACommonSettings : RootSettings, IVRASettings
    {
        private OutputType m_defaultOutputType = OutputType.AC1;
        private SignalType m_defaultSignalType = SignalType.SSM300;
        private PulseType m_defaultPulseType = PulseType.Gated;
        private TestAudioMode m_testAudioMode;
        private bool m_ffBinaural;
        private bool m_scoreAlwaysAsBinaural;
        /// <summary>
        /// Default port values are kept as they stand; only ControlPortNumber is read by
        /// VROAViewModel, which uses it for both the remote server and the IP broadcaster.
        /// </summary>
        private ushort m_portNumber = (ushort) 39063;
        private ushort m_controlPortNumber = (ushort) 39060;
        private bool m_enableIpBroadcast = true;
        /// <summary>
        /// True by default, so no remote server or broadcaster is started on activation until this
        /// is switched off.
        /// </summary>
        private bool m_isLocalPresentation = true;
        private string m_monitorCamera;
        private VRAScreenSettings m_screenSettings;
        private SpeechMaterialSettings m_speechMaterialSettings;
        private VROAAuxControlSettings m_auxSettings;

        /// <summary>
        /// VROAViewModel.Activate selects the output whose type matches this value, falls back to
        /// the first available output if none matches, and selects none if there are no outputs.
        /// </summary>
        [Group("Default")]
        [Label("DefaultOutput_Desc")]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", "AvailableOutputs", "Settings.dll")]
        public OutputType DefaultOutputType
        {
            get { return m_defaultOutputType; }
            set { SetProperty(value, ref m_defaultOutputType); }
        }

        /// <summary>
        /// Only the two listed modes are offered, and the AccessLevel attribute ties the setting to
        /// the Analyst level.
        /// </summary>
        [Group("VROATestSettings")]
        [Label("dBWeighting")]
        [AvailableValues(TestAudioMode.NormalHearing, TestAudioMode.HL)]
        [AccessLevel(Common.Interfaces.Enums.AccessLevel.Analyst, false)]
        public TestAudioMode TestAudioMode
        {
            get { return m_testAudioMode; }
            set { SetProperty(value, ref m_testAudioMode); }
        }

        [Group("VROATestSettings")]
        [Label("VRASettingsFreeFieldBinaural", typeof(VRAResources))]
        public bool FFBinaural
        {
            get { return m_ffBinaural; }
            set { SetProperty(value, ref m_ffBinaural); }
        }

        [Group("VROATestSettings")]
        [Label("FreeFieldBinauralScoring")]
        public bool ScoreAlwaysAsBinaural
        {
            get { return m_scoreAlwaysAsBinaural; }
            set { SetProperty(value, ref m_scoreAlwaysAsBinaural); }
        }

        /// <summary>
        /// Unlike the screening settings, Speech is one of the offered signals here.
        /// </summary>
        [Group("Default")]
        [AvailableValues(SignalType.SSM300, SignalType.SSM500, SignalType.SSM650, SignalType.SSM800, SignalType.Speech)]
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

        /// <summary>
        /// VROAViewModel matches this property's name as a string in its change handler, as it does
        /// for ControlPortNumber, EnableIPBroadcast and MonitorCamera, so renaming any of them
        /// silently stops the server restarts.
        /// </summary>
        [DoNotShow]
        [Label("LocalPresentation")]
        public bool IsLocalPresentation
        {
            get { return m_isLocalPresentation; }
            set { SetProperty(value, ref m_isLocalPresentation); }
        }

        [DoNotShow]
        public ushort PortNumber
        {
            get { return m_portNumber; }
            set { SetProperty(value, ref m_portNumber); }
        }

        [DoNotShow]
        public ushort ControlPortNumber
        {
            get { return m_controlPortNumber; }
            set { SetProperty(value, ref m_controlPortNumber); }
        }

        /// <summary>
        /// Has effect only while IsLocalPresentation is false; in local mode no broadcaster is
        /// created whatever this value is.
        /// </summary>
        [DoNotShow]
        public bool EnableIPBroadcast
        {
            get { return m_enableIpBroadcast; }
            set { SetProperty(value, ref m_enableIpBroadcast); }
        }

        /// <summary>
        /// VROAViewModel passes this name to VROASetupViewModel.IsValidCameraName to decide
        /// IsLiveVideoEnabled.
        /// </summary>
        [DoNotShow]
        public string MonitorCamera
        {
            get { return m_monitorCamera; }
            set { SetProperty(value, ref m_monitorCamera); }
        }

        [DoNotShow]
        public VRAScreenSettings ScreenSettings
        {
            // Creates a default instance on first read, so a reader never gets null, even after
            // null was assigned.
            get { return m_screenSettings ?? (m_screenSettings = new VRAScreenSettings()); }
            set { m_screenSettings = value; }
        }

        [DoNotShow]
        public SpeechMaterialSettings SpeechMaterialSettings
        {
            get { return m_speechMaterialSettings ?? (m_speechMaterialSettings = new SpeechMaterialSettings()); }
            set { SetProperty(value, ref m_speechMaterialSettings); }
        }

        [DoNotShow]
        public VROAAuxControlSettings AuxControlSettings
        {
            // VROAViewModel.CreateAuxControlViewModel hands this instance to the aux control view
            // model, so the lazily created default is the one that view model edits.
            get { return m_auxSettings ?? (m_auxSettings = new VROAAuxControlSettings()); }
            set { SetProperty(value, ref m_auxSettings); }
        }
    }
}

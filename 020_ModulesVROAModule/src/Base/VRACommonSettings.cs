/*
 * Holds the user-specific VRA settings: output, signal and pulse defaults, audio mode, binaural
 * flags, and the presentation and screen layout. Simple values go through SetProperty on private
 * fields that carry their starting values. Each screen slot keeps a Windows Forms Screen, which is
 * kept out of JSON, together with a plain device-name string. On first read the getter looks that
 * name up in Screen.AllScreens and caches the match, and the setter writes the name back. The name
 * properties must therefore be filled, for example by loading saved settings, before a screen
 * getter is first read, or the slot stays null.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Modules.Implementation;
using Modules.VROAModule.Views.Test;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Modules.VROAModule.Base
{
    [UserSpecific]
    public class VRACommonSettings : RootSettings
    {
        /// <summary>
        /// These starting values stay until a stored value replaces them: OR output, Speech signal
        /// and ShortPulse. m_testAudioMode and the two binaural flags start at their type defaults.
        /// </summary>
        private OutputType m_defaultOutputType = OutputType.OR;
        private SignalType m_defaultSignalType = SignalType.Speech;
        private PulseType m_defaultPulseType = PulseType.ShortPulse;
        private TestAudioMode m_testAudioMode;
        private bool m_FFBinaural;
        private bool m_ScoreAlwaysAsBinaural;
        private bool m_KeepScreenOn = true;
        /// <summary>
        /// Cached Screen objects for the four slots. The setters fill them, or the getters fill
        /// them lazily from the matching *ScreenName string, and they are never written to JSON.
        /// </summary>
        private Screen m_primaryScreen;
        private Screen m_centerScreen;
        private Screen m_leftScreen;
        private Screen m_rightScreen;
        private bool m_primaryScreenBlackout;

        /// <summary>
        /// Software rendering forced on, one presentation screen and local presentation are the
        /// starting choices; the port number is only stored and exposed here.
        /// </summary>
        private bool m_forceSoftwareRendering = true;
        private int m_numberOfPresentationScreens = 1;
        private ushort m_portNumber = 39063;
        private bool m_isLocalPresentation = true;

        /// <summary>
        /// Device name of the monitoring camera as picked in setup; it can also hold the bracketed
        /// None label that the setup view model writes.
        /// </summary>
        private string m_monitorCamera;

        /// <summary>
        /// The allowed outputs come from a resolver named by a type-name string plus a member name,
        /// so the compiler does not catch a rename of AvailableOutputsHelper or its
        /// AvailableOutputs member.
        /// </summary>
        [Group("Default")]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", nameof(AvailableOutputsHelper.AvailableOutputs))]
        [Label("DefaultOutput_Desc")]
        public OutputType DefaultOutputType
        {
            get => m_defaultOutputType;
            set => SetProperty(value, ref m_defaultOutputType);
        }

        /// <summary>
        /// Only Calibrated and Flat are listed as values, and the AccessLevel attribute names
        /// Admin.
        /// </summary>
        [Group("VROATestSettings")]
        [AvailableValues(TestAudioMode.Calibrated, TestAudioMode.Flat)]
        [AccessLevel(AccessLevel.Admin, false)]
        [Label("dBWeighting")]
        public TestAudioMode TestAudioMode
        {
            get => m_testAudioMode;
            set => SetProperty(value, ref m_testAudioMode);
        }

        [Group("VROATestSettings")]
        [Label(nameof(Common.Localization.Properties.Resources.VRASettingsFreeFieldBinaural), typeof(Common.Localization.Properties.Resources))]
        public bool FFBinaural
        {
            get => m_FFBinaural;
            set => SetProperty(value, ref m_FFBinaural);
        }

        [Group("VROATestSettings")]
        [Label(nameof(Common.Localization.Properties.Resources.VRASettingsFreeFieldBinauralScoring), typeof(Common.Localization.Properties.Resources))]
        public bool ScoreAlwaysAsBinaural
        {
            get => m_ScoreAlwaysAsBinaural;
            set => SetProperty(value, ref m_ScoreAlwaysAsBinaural);
        }

        [Group("Default")]
        [AvailableValues(SignalType.Speech, SignalType.ICRA1, SignalType.ICRA3, SignalType.Noise)]
        [View(ViewType.ComboBox)]
        [Label(nameof(TestAudioTestSettings_Local.DefaultSignal_Desc))]
        public SignalType DefaultSignalType
        {
            get => m_defaultSignalType;
            set => SetProperty(value, ref m_defaultSignalType);
        }

        [Group("Default")]
        [Label(nameof(TestAudioTestSettings_Local.DefaultPulseType_Desc))]
        [AvailableValues(PulseType.ShortPulse, PulseType.LongPulse)]
        public PulseType DefaultPulseType
        {
            get => m_defaultPulseType;
            set => SetProperty(value, ref m_defaultPulseType);
        }

        [Group("VROATestSettings")]
        [Label(nameof(Common.Localization.Properties.Resources.VRASettingsKeepScreenOn), typeof(Common.Localization.Properties.Resources))]
        public bool KeepScreenOn
        {
            get => m_KeepScreenOn;
            set => SetProperty(value, ref m_KeepScreenOn);
        }

        /// <summary>
        /// Most of the DoNotShow properties from here down are wrapped by VROASetupViewModel, which
        /// checks for an equal value before writing; PortNumber is not wrapped there.
        /// </summary>
        [DoNotShow]
        [Label(nameof(Common.Localization.Properties.Resources.LocalPresentation), typeof(Common.Localization.Properties.Resources))]
        public bool IsLocalPresentation
        {
            get => m_isLocalPresentation;
            set => SetProperty(value, ref m_isLocalPresentation);
        }


        [DoNotShow]
        public ushort PortNumber
        {
            get => m_portNumber;
            set => SetProperty(value, ref m_portNumber);
        }

		[DoNotShow]
        [Label("Force Software Rendering")]
		public bool ForceSoftwareRendering
        {
            get => m_forceSoftwareRendering;
            set => SetProperty(value, ref m_forceSoftwareRendering);
        }

        [DoNotShow]
        [Label(nameof(Common.Localization.Properties.Resources.NumberOfPresentationScreens), typeof(Common.Localization.Properties.Resources))]
        public int NumberOfPresentationScreens
        {
            get => m_numberOfPresentationScreens;
            set => SetProperty(value, ref m_numberOfPresentationScreens);
        }

        /// <summary>
        /// Not serialized: PrimaryScreenName carries the choice, and this getter turns it back into
        /// a Screen.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen PrimaryScreen
        {
            get
            {
                // A scan happens only when nothing is cached and a name exists. A slot with no
                // saved name returns null without touching Screen.AllScreens, and a name that
                // matched once is not looked up again.
                if (m_primaryScreen == null && PrimaryScreenName != null)
                {
                    // The loop does not stop at the first hit, so if two screens shared a device
                    // name the last one would win; if none matches, the cache stays null and the
                    // next read scans again.
                    foreach (var screen in Screen.AllScreens)
                    {
                        if (screen.DeviceName.Equals(PrimaryScreenName))
                        {
                            m_primaryScreen = screen;
                        }
                    }
                }
                return m_primaryScreen;
            }
            set
            {
                // Setting the same object again returns early, so the name is not rewritten and no
                // PropertyChanged event is raised.
                if (value == m_primaryScreen)
                {
                    return;
                }

                m_primaryScreen = value;
                // The null-conditional clears the saved name when the slot is set to null, so the
                // cleared choice is persisted too.
                PrimaryScreenName = m_primaryScreen?.DeviceName;
                // Only PrimaryScreen is announced; PrimaryScreenName is a plain auto-property and
                // raises nothing of its own.
                OnPropertyChanged(nameof(PrimaryScreen));
            }
        }

        /// <summary>
        /// Same lazy name-to-Screen pattern as PrimaryScreen, backed by CenterScreenName.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen CenterScreen
        {
            get
            {
                if (m_centerScreen == null && CenterScreenName != null)
                {
                    foreach (var screen in Screen.AllScreens)
                    {
                        if (screen.DeviceName.Equals(CenterScreenName))
                        {
                            m_centerScreen = screen;
                        }
                    }
                }
                return m_centerScreen;
            }
            set
            {
                if (value == m_centerScreen)
                {
                    return;
                }

                m_centerScreen = value;
                CenterScreenName = m_centerScreen?.DeviceName;
                OnPropertyChanged(nameof(CenterScreen));
            }
        }

        /// <summary>
        /// Same lazy name-to-Screen pattern as PrimaryScreen, backed by LeftScreenName.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen LeftScreen
        {
            get
            {
                if (m_leftScreen == null && LeftScreenName != null)
                {
                    foreach (var screen in Screen.AllScreens)
                    {
                        if (screen.DeviceName.Equals(LeftScreenName))
                        {
                            m_leftScreen = screen;
                        }
                    }
                }
                return m_leftScreen;
            }
            set
            {
                if (value == m_leftScreen)
                {
                    return;
                }

                m_leftScreen = value;
                LeftScreenName = m_leftScreen?.DeviceName;
                OnPropertyChanged(nameof(LeftScreen));
            }
        }

        /// <summary>
        /// Same lazy name-to-Screen pattern as PrimaryScreen, backed by RightScreenName.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen RightScreen
        {
            get
            {
                if (m_rightScreen == null && RightScreenName != null)
                {
                    foreach (var screen in Screen.AllScreens)
                    {
                        if (screen.DeviceName.Equals(RightScreenName))
                        {
                            m_rightScreen = screen;
                        }
                    }
                }
                return m_rightScreen;
            }
            set
            {
                if (value == m_rightScreen)
                {
                    return;
                }

                m_rightScreen = value;
                RightScreenName = m_rightScreen?.DeviceName;
                OnPropertyChanged(nameof(RightScreen));
            }
        }

        [DoNotShow]
        public bool PrimaryScreenBlackout
        {
            get => m_primaryScreenBlackout;
            set => SetProperty(value, ref m_primaryScreenBlackout);
        }

        /// <summary>
        /// Saved device names behind the four Screen properties. Writing one of these after its
        /// Screen has been cached does not change what the Screen getter returns, because the
        /// getter only resolves names while its cache is null.
        /// </summary>
        [DoNotShow]
        public string PrimaryScreenName { get; set; }

        [DoNotShow]
        public string CenterScreenName { get; set; }

        [DoNotShow]
        public string LeftScreenName { get; set; }

        [DoNotShow]
        public string RightScreenName { get; set; }

        [DoNotShow]
        public string MonitorCamera
        {
            get => m_monitorCamera;
            set => SetProperty(value, ref m_monitorCamera);
        }
    }
}

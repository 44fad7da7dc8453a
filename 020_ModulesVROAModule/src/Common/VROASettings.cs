/*
 * Holds this module's user-specific settings: timing and reward options, output and signal
 * defaults, and which displays to present on. Each value has a backing field with a default and is
 * set through SetProperty. The attributes on each property tell a settings view how to show it.
 * Displays are stored as device-name strings because the Screen properties are left out of JSON.
 * Each Screen getter matches its name against Screen.AllScreens on first read and caches the
 * result, and each Screen setter writes the name back.
 */
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace Modules.VROAModule.Common
{
    [UserSpecific]
    public class VROASettings : Settings
    {
        #region Properties
        /// <summary>
        /// Starts at 2, the lower of the two values AvailableValues offers for this property.
        /// </summary>
        private int m_stimulusLength = 2;

        [Label("VRASettingsStimulusLength", typeof(Resources))]
        [View(ViewType.ValueSelect)]
        [AvailableValues(2, 4)]
        [EnabledBinding("DisableSettings")]
        public int StimulusLength
        {
            get
            {
                return m_stimulusLength;
            }
            set
            {
                SetProperty(value, ref m_stimulusLength);
            }
        }

        /// <summary>
        /// Starts at 1, which lies inside the 1 to 6 range passed to the NumericUpDown view.
        /// </summary>
        private int m_responseWindow = 1;

        [Label("VRASettingsResponseWindow", typeof(Resources))]
        [View(ViewType.NumericUpDown, 1, 6, 1)]
        [EnabledBinding("DisableSettings")]
        public int ResponseWindow
        {
            get
            {
                return m_responseWindow;
            }
            set
            {
                SetProperty(value, ref m_responseWindow);
            }
        }

        /// <summary>
        /// Left at 0, which is the first of the values offered to the selector.
        /// </summary>
        private float m_nonStimulusRate;

        [Label("VRASettingsNonStimulusRate", typeof(Resources))]
        [View(ViewType.ValueSelect)]
        [AvailableValues(0, 0.1, 0.2, 0.3)]
        [EnabledBinding("DisableSettings")]
        public float NonStimulusRate
        {
            get
            {
                return m_nonStimulusRate;
            }
            set
            {
                SetProperty(value, ref m_nonStimulusRate);
            }
        }

        /// <summary>
        /// Starts at 1, the lowest value in the range passed to its view.
        /// </summary>
        private int m_rewardLength = 1;

        [Label("VRASettingsRewardLength", typeof(Resources))]
        [View(ViewType.NumericUpDown, 1, 20, 1, 1, false)]
        [EnabledBinding("DisableSettings")]
        public int RewardLength
        {
            get
            {
                return m_rewardLength;
            }
            set
            {
                SetProperty(value, ref m_rewardLength);
            }
        }

        /// <summary>
        /// Starts true, so rewards begin randomised unless the user turns this off.
        /// </summary>
        private bool m_rewardsRandomised = true;

        [Label("VRASettingsRewardsRandomised", typeof(Resources))]
        [EnabledBinding("DisableSettings")]
        public bool RewardsRandomised
        {
            get
            {
                return m_rewardsRandomised;
            }
            set
            {
                SetProperty(value, ref m_rewardsRandomised);
            }
        }

        private OutputType m_defaultOutputType = OutputType.PC;

        [Label("DefaultOutput_Desc")]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", "AvailableOutputs")]
        public OutputType DefaultOutputType
        {
            get
            {
                return m_defaultOutputType;
            }
            set
            {
                SetProperty(value, ref m_defaultOutputType);
            }
        }

        /// <summary>
        /// No initialiser, so this starts at the enum's default value until it is set.
        /// </summary>
        private TestAudioMode m_testAudioMode;

        [Label("dBWeighting")]
        [AvailableValues(TestAudioMode.dBa, TestAudioMode.dB)]
        [AccessLevel(AccessLevel.TestAdministrator, false)]
        public TestAudioMode TestAudioMode
        {
            get
            {
                return m_testAudioMode;
            }

            set
            {
                SetProperty(value, ref m_testAudioMode);
            }
        }

        /// <summary>
        /// Unlike the settings above, this has no EnabledBinding attribute, so it does not follow
        /// DisableSettings.
        /// </summary>
        private bool m_FFBinaural = false;

        [Label("VRASettingsFreeFieldBinaural", typeof(Resources))]
        public bool FFBinaural
        {
            get
            {
                return m_FFBinaural;
            }

            set
            {
                SetProperty(value, ref m_FFBinaural);
            }
        }

        private SignalType m_defaultSignalType = SignalType.Conditioning;

        [AvailableValues(SignalType.Conditioning, SignalType.Tone, SignalType.Word)]
        [View(ViewType.RadioButtons)]
        [Label("DefaultSignal_Desc")]
        public SignalType DefaultSignalType
        {
            get
            {
                return m_defaultSignalType;
            }

            set
            {
                SetProperty(value, ref m_defaultSignalType);
            }
        }

        private PulseType m_defaultPulseType = PulseType.Click;
        [Label("DefaultPulseType_Desc")]
        [AvailableValues(PulseType.Click, PulseType.Square)]
        public PulseType DefaultPulseType
        {
            get
            {
                return m_defaultPulseType;
            }

            set
            {
                SetProperty(value, ref m_defaultPulseType);
            }
        }

        private bool m_KeepScreenOn = true;

        [Label("VRASettingsKeepScreenOn", typeof(Resources))]
        public bool KeepScreenOn
        {
            get { return m_KeepScreenOn; }
            set
            {
                SetProperty(value, ref m_KeepScreenOn);
            }
        }
        

        /// <summary>
        /// Hidden from the settings view by DoNotShow, but still set through SetProperty. It starts
        /// true.
        /// </summary>
        private bool m_forceSoftwareRendering = true;
        [DoNotShow]
        [Label("Force Software Rendering")]
        public bool ForceSoftwareRendering
        {
            get { return m_forceSoftwareRendering; }
            set
            {
                SetProperty(value, ref m_forceSoftwareRendering);
            }
        }

        private int m_numberOfPresentationScreens = 1;
        [DoNotShow]
        [Label("Number Of Presentation Screens")]
        public int NumberOfPresentationScreens
        {
            get { return m_numberOfPresentationScreens; }
            set
            {
                SetProperty(value, ref m_numberOfPresentationScreens);
            }
        }

        /// <summary>
        /// The Screen is not serialised. It is rebuilt from PrimaryScreenName, which is persisted
        /// in its place.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen PrimaryScreen
        {
            get
            {
                // The lookup runs only while nothing is cached and a name exists. If no display
                // has that name, the field stays null and the scan runs again on every read.
                if (m_primaryScreen==null && PrimaryScreenName!=null)
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        // A plain string Equals, so the match is ordinal and case-sensitive. If
                        // several displays matched, the last one in the loop would win.
                        if (screen.DeviceName.Equals(PrimaryScreenName))
                        {
                            m_primaryScreen = screen;
                        }
                    }
                }

                return m_primaryScreen;
            }
            // Only a changed value updates the stored name and raises OnPropertyChanged.
            set
            {
                if (value != m_primaryScreen)
                {
                    m_primaryScreen = value;
                    // Setting null clears the name too, so a later read does not look up the old
                    // display again.
                    PrimaryScreenName = m_primaryScreen?.DeviceName;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// A cache filled by the getter. Writing PrimaryScreenName directly does not reset it, so
        /// an old match can outlive a new name.
        /// </summary>
        private Screen m_primaryScreen;

        /// <summary>
        /// Pairs with AttentionGrabberScreenName rather than a name that matches its own, and
        /// otherwise follows the same lookup-and-cache pattern as PrimaryScreen.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen CenterScreen
        {
            get
            {
                if (m_centerScreen == null && AttentionGrabberScreenName != null)
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        if (screen.DeviceName.Equals(AttentionGrabberScreenName))
                        {
                            m_centerScreen = screen;
                        }
                    }
                }

                return m_centerScreen;
            }
            set
            {
                if (value != m_centerScreen)
                {
                    m_centerScreen = value;
                    // Keeps the persisted name in step with the chosen display, so the same
                    // display can be found again after a reload.
                    AttentionGrabberScreenName = m_centerScreen?.DeviceName;
                    OnPropertyChanged();
                }
            }
        }
        private Screen m_centerScreen;

        /// <summary>
        /// Resolved from LeftScreenName in the same way. The result stays null while no display has
        /// that name.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen LeftScreen
        {
            get
            {
                if (m_leftScreen == null && LeftScreenName != null)
                {
                    foreach (Screen screen in Screen.AllScreens)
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
                if (value != m_leftScreen)
                {
                    m_leftScreen = value;
                    LeftScreenName = m_leftScreen?.DeviceName;
                    OnPropertyChanged();
                }
            }
        }
        private Screen m_leftScreen;

        /// <summary>
        /// Resolved from RightScreenName in the same way. It rescans Screen.AllScreens on each read
        /// until a match is cached.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public Screen RightScreen
        {
            get
            {
                if (m_rightScreen == null && RightScreenName != null)
                {
                    foreach (Screen screen in Screen.AllScreens)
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
                if (value != m_rightScreen)
                {
                    m_rightScreen = value;
                    RightScreenName = m_rightScreen?.DeviceName;
                    OnPropertyChanged();
                }
            }
        }
        private Screen m_rightScreen;

        /// <summary>
        /// Hidden from the view, but unlike the Screen properties it is not excluded from JSON.
        /// </summary>
        private bool m_primaryScreenBlackout;
        [DoNotShow]
        public bool PrimaryScreenBlackout
        {
            get { return m_primaryScreenBlackout; }
            set
            {
                SetProperty(value, ref m_primaryScreenBlackout);
            }
        }

        /// <summary>
        /// These plain auto-properties are what JSON keeps for the four displays. Setting them
        /// raises no change notification and does not refresh a Screen that is already cached.
        /// </summary>
        [DoNotShow]
        public string PrimaryScreenName { get; set; }

        /// <summary>
        /// Read and written by CenterScreen.
        /// </summary>
        [DoNotShow]
        public string AttentionGrabberScreenName { get; set; }

        [DoNotShow]
        public string LeftScreenName { get; set; }

        [DoNotShow]
        public string RightScreenName { get; set; }

        /// <summary>
        /// Each property tagged EnabledBinding("DisableSettings") refers to this name. The getter
        /// always returns false, and there is no setter.
        /// </summary>
        [DoNotShow]
        public bool DisableSettings
        {
            get
            {
                return false;
            }
        }
        #endregion

    }
}

/*
 * Stores the parameters of an automatic tone audiometry run as notifying properties on a Settings
 * base, and decorates each one with attributes for its group, label, view type and offered values.
 * Most setters just forward to SetProperty, and TimingGroupReset stores nothing. The timing
 * setters are the only ones with logic: SignalDuration, SilenceMin, SilenceMax and ResponseTimeOut
 * clamp and push one another. As long as values go through them, signal duration stays at or below
 * both silence minimum and response timeout, and silence minimum stays at or below silence
 * maximum. Each clamp compares against whatever the other fields hold at that moment, so the order
 * of assignments changes what is stored.
 */
using Common.Config.Attributes;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using JetBrains.Annotations;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    [AccessLevel(AccessLevel.Developer)]
    public class AutoAudiometrySettings : Settings
    {
        #region Fields

        /// <summary>
        /// The default list holds six of the frequencies offered in AvailableValues, including
        /// 1000, which the property marks as required.
        /// </summary>
        private AsyncOrderedObservableCollection<int> m_testFrequencies = new AsyncOrderedObservableCollection<int>() { 250, 500, 1000, 2000, 4000, 8000 };
        private AutoAudiometryTestMethod m_testMethod = AutoAudiometryTestMethod.US_Bell;
        private bool m_repeat1KHz = true;
        private bool m_testBothEars = true;
        private int m_acscendingDownStepSize = 10;
        private int m_ascendingUpStepSize = 5;
        /// <summary>
        /// Defaults to 0, which is one of the three values the property offers (0, 2, 1).
        /// </summary>
        private int m_loggingLevel;
        private bool m_shortenAscending;
        private bool m_shortenBracketing;
        private int m_bracketingStepSize = 5;
        private int m_maxDeviation = 10;
        private SignalType m_signalType = SignalType.Tone;
        private PulseType m_pulseType = PulseType.Intermittent;
        /// <summary>
        /// The timing defaults already satisfy the order the timing setters keep: signal 1500 ≤
        /// silence min 1500 ≤ silence max 2500, and signal 1500 ≤ response timeout 3000.
        /// </summary>
        private int m_signalDuration = 1500;
        private int m_silenceMin = 1500;
        private int m_silenceMax = 2500;
        private int m_responseTimeOut = 3000;
        /// <summary>
        /// The defaults 120 and 70 lie within the slider ranges 60–120 and 40–80. The setters do
        /// not clamp, so any int assigned in code is stored as given.
        /// </summary>
        private int m_maxLevelAc = 120;
        private int m_maxLevelBc = 70;
        private bool m_playSounds = true;

        #endregion Fields

        #region Public Properties

        //--------------------------
        #region Test

        [Group("Test_Group")]
        [NotNull]
        [View(ViewType.ListCheckbox)]
        [AvailableValues(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [RequiredValues(1000)]
        [Label("TestFrequencies_Desc")]
        public AsyncOrderedObservableCollection<int> TestFrequencies
        {
            get
            {
                return m_testFrequencies;
            }
            set
            {
                // Only replacing the whole collection reference goes through here. Adding or
                // removing frequencies inside the existing collection does not call this setter.
                SetProperty(value, ref m_testFrequencies);
            }
        }

        [Group("Test_Group")]
        [AvailableValues(AutoAudiometryTestMethod.US_Bell, AutoAudiometryTestMethod.UK_British_Society)]
        [View(ViewType.ListRadioButton)]
        [Label("TestMethod_Desc")]
        public AutoAudiometryTestMethod TestMethod
        {
            get
            {
                return m_testMethod;
            }
            set
            {
                SetProperty(value, ref m_testMethod);
            }
        }

        [Group("Test_Group")]
        [Label("Repeat1KHz_Desc")]
        public bool Repeat1KHz
        {
            get
            {
                return m_repeat1KHz;
            }
            set
            {
                SetProperty(value, ref m_repeat1KHz);
            }
        }

        [Group("Test_Group")]
        [Label("TestBothEars_Desc")]
        public bool TestBothEars
        {
            get
            {
                return m_testBothEars;
            }
            set
            {
                SetProperty(value, ref m_testBothEars);
            }
        }

        #endregion Test

        //--------------------------
        #region Feedback

        [Group("Feedback")]
        [View(ViewType.ComboBox)]
        [AvailableValues(0, 2, 1)]
        [Label("LoggingLevel_Desc")]
        public int LoggingLevel
        {
            get
            {
                return m_loggingLevel;
            }
            set
            {
                SetProperty(value, ref m_loggingLevel);
            }
        }

        [Group("Feedback")]
        [Label("PlaySounds_Desc")]
        public bool PlaySounds
        {
            get
            {
                return m_playSounds;
            }
            set
            {
                SetProperty(value, ref m_playSounds);
            }
        }

        #endregion Feedback

        //--------------------------
        #region Ascending

        [Group("AscendingSettings_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 2, 5, 10)]
        [Label("DescendingStepSize_Desc")]
        public int AcscendingDownStepSize
        {
            get
            {
                return m_acscendingDownStepSize;
            }
            set
            {
                SetProperty(value, ref m_acscendingDownStepSize);
            }
        }

        [Group("AscendingSettings_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 5, 10)]
        [Label("AscendingStepSize_Desc")]
        public int AscendingUpStepSize
        {
            get
            {
                return m_ascendingUpStepSize;
            }
            set
            {
                SetProperty(value, ref m_ascendingUpStepSize);
            }
        }

        [Group("AscendingSettings_Group")]
        [Label("Shorten_Desc")]
        public bool ShortenAscending
        {
            get
            {
                return m_shortenAscending;
            }
            set
            {
                SetProperty(value, ref m_shortenAscending);
            }
        }

        #endregion Ascending

        //--------------------------
        #region Bracketing

        [Group("BracketingSettings_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 2, 5, 10)]
        [Label("LevelStep_Desc")]
        public int BracketingStepSize
        {
            get
            {
                return m_bracketingStepSize;
            }
            set
            {
                SetProperty(value, ref m_bracketingStepSize);
            }
        }

        [Group("BracketingSettings_Group")]
        [Label("Shorten_Desc")]
        public bool ShortenBracketing
        {
            get
            {
                return m_shortenBracketing;
            }
            set
            {
                SetProperty(value, ref m_shortenBracketing);
            }
        }

        #endregion Bracketing

        //--------------------------
        #region Advanced

        [Group("Advanced_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 20, 1)]
        [Label("MaxDeviation_Desc")]
        public int MaxDeviation
        {
            get
            {
                return m_maxDeviation;
            }
            set
            {
                SetProperty(value, ref m_maxDeviation);
            }
        }

        #endregion Advanced

        //--------------------------
        #region Signal

        [Group("Signal_Group")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(SignalType.Tone, SignalType.Warble, SignalType.ModulatedTone)]
        [AvailableValueNames("Default")]
        [Label("SignalType_Desc")]
        public SignalType SignalType
        {
            get
            {
                return m_signalType;
            }
            set
            {
                SetProperty(value, ref m_signalType);
            }
        }

        [Group("Signal_Group")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(PulseType.Continuous, PulseType.Intermittent, PulseType.Gated)]
        [AvailableValueNames("Default")]
        [Label("PulseType_Desc")]
        public PulseType PulseType
        {
            get
            {
                return m_pulseType;
            }
            set
            {
                SetProperty(value, ref m_pulseType);
            }
        }

        #endregion Signal

        //--------------------------
        #region Timing

        [Group("Timing_Group")]
        [Label("SignalDuration_Desc")]
        [DefaultAttribute(1500)]
        [View(ViewType.Slider, 1000, 2000, 100)]
        public int SignalDuration
        {
            get => m_signalDuration;
            set
            {
                // The follow-up pushes run only when SetProperty reports a change, so assigning
                // the current value does nothing more.
                if (SetProperty(value, ref m_signalDuration))
                {
                    // Raising the signal drags silence minimum up with it, and that setter may in
                    // turn raise SilenceMax. For example, with 1500/1500/2500, setting
                    // SignalDuration to 2000 gives SilenceMin 2000 while SilenceMax stays 2500.
                    // Lowering the signal leaves the other values unchanged.
                    if (m_silenceMin < m_signalDuration)
                    {
                        SilenceMin = m_signalDuration;
                    }
                    // With the default timeout of 3000, a signal of 2000 leaves it alone, while a
                    // signal of 3500 would raise it to 3500.
                    if (m_responseTimeOut < m_signalDuration)
                    {
                        ResponseTimeOut = m_signalDuration;
                    }
                }
            }
        }

        [Group("Timing_Group")]
        [Label("SilenceDurationMin_Desc")]
        [DefaultAttribute(1500)]
        [View(ViewType.Slider, 1000, 5000, 100)]
        public int SilenceMin
        {
            get => m_silenceMin;
            set
            {
                // Values below the current signal duration are raised rather than rejected. With
                // signal 1500, assigning 1200 stores 1500.
                if (value < m_signalDuration)
                {
                    value = m_signalDuration;
                }

                if (SetProperty(value, ref m_silenceMin))
                {
                    // Keeps silence minimum ≤ silence maximum. Setting SilenceMin to 3000 while
                    // SilenceMax is 2500 raises SilenceMax to 3000 too.
                    if (m_silenceMax < m_silenceMin)
                    {
                        SilenceMax = m_silenceMin;
                    }
                }
            }
        }

        [Group("Timing_Group")]
        [Label("SilenceDurationMax_Desc")]
        [DefaultAttribute(2500)]
        [View(ViewType.Slider, 1000, 5000, 100)]
        public int SilenceMax
        {
            get => m_silenceMax;
            set
            {
                // Clamps against the current minimum, so lowering the maximum below the minimum
                // stores the minimum instead. With min 2000, assigning 1800 stores 2000.
                if (value < m_silenceMin)
                {
                    value = m_silenceMin;
                }
                SetProperty(value, ref m_silenceMax);
            }
        }

        [Group("Timing_Group")]
        [Label("ResponseTimeout_Desc")]
        [DefaultAttribute(3000)]
        [View(ViewType.Slider, 1000, 5000, 100)]
        public int ResponseTimeOut
        {
            get => m_responseTimeOut;
            set
            {
                // The timeout is never stored below the current signal duration. With signal 1500,
                // assigning 1000 stores 1500.
                if (value < m_signalDuration)
                {
                    value = m_signalDuration;
                }
                SetProperty(value, ref m_responseTimeOut);
            }
        }

        /// <summary>
        /// This property carries no state: get always returns null and set discards its value, so
        /// only its attributes matter.
        /// </summary>
        [Group("Timing_Group")]
        [Label("ResponseTimeout_Desc")]
        [View(ViewType.ResetButton)]
        public GroupReset TimingGroupReset
        {
            get => null;
            set { }
        }

        #endregion Timing

        //--------------------------
        #region Max levels

        [Group("MaxLevels_Group")]
        [Label("Ac_Desc")]
        [View(ViewType.Slider, 60, 120, 5)]
        public int MaxLevelAc
        {
            get
            {
                return m_maxLevelAc;
            }
            set
            {
                SetProperty(value, ref m_maxLevelAc);
            }
        }

        [Group("MaxLevels_Group")]
        [Label("Bc_Desc")]
        [View(ViewType.Slider, 40, 80, 5)]
        public int MaxLevelBc
        {
            get
            {
                return m_maxLevelBc;
            }
            set
            {
                SetProperty(value, ref m_maxLevelBc);
            }
        }

        #endregion Max levels

        #endregion Public Properties
    }
}

/*
 * Holds the settings for manual tone audiometry: start-up level and output, signal and pulse
 * shape, keyboard step sizes, automatic presentation, recording, silent keys, the PTA and HFA
 * frequency sets, and a nested automatic audiometry block. Each property stores into its own field
 * through SetProperty, and the attributes tell the settings UI how to group, offer and restrict
 * it. Two setters keep a rule between fields: turning AutoRecord on resets FrequencyJumpStrategy
 * to None, and choosing a faster or slower jump strategy turns AutoRecord off. Whichever of the
 * two is assigned later wins, so these setters never leave AutoRecord true alongside a faster or
 * slower strategy.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class AudiometryGeneralSettings : Settings
    {
        /// <summary>
        /// Starting values used until stored settings replace them: level 65, output AC1, a steady
        /// tone with short pulses.
        /// </summary>
        private int m_defaultLevel = 65;
        /// <summary>
        /// Default PTA and HFA frequency sets in Hz; users pick from the eleven values offered on
        /// the properties below.
        /// </summary>
        private AsyncObservableCollection<int> m_ptaFrequencies = new AsyncObservableCollection<int> { 500, 1000, 2000 };
        private AsyncObservableCollection<int> m_hfaFrequencies = new AsyncObservableCollection<int> { 1000, 2000, 4000 };
        /// <summary>
        /// Keyboard defaults are LevelUnits 5, up step 1 and down step 2. Each is limited in the UI
        /// to the values on its AvailableValues attribute.
        /// </summary>
        private int m_levelUnits = 5;
        private int m_levelUnitUpStep = 1;
        private int m_levelUnitDownStep = 2;
        private bool m_reverseArrows;
        private OutputType m_defaultOutputType = OutputType.AC1;
        private SignalType m_defaultSignalType = SignalType.Tone;
        private PulseType m_defaultPulseType = PulseType.Short;
        /// <summary>
        /// AutoRecord starts on while the jump strategy starts at None, so the defaults already
        /// satisfy the rule between the two.
        /// </summary>
        private bool m_autoRecord = true;
        private bool m_useSilentKeys;
        private bool m_autoDeactivateSilentKeys = true;
        private SilentKeyArrowMode m_silentKeyArrowMode = SilentKeyArrowMode.Normal;
        /// <summary>
        /// The auto-present delay and the pulse on and off times all start at 250, inside their
        /// sliders' 50 to 1000 range.
        /// </summary>
        private int m_autoPresentDelay = 250;
        private bool m_reversePresentInterrupt;
        private int m_pulseOnTime = 250;
        private int m_pulseOffTime = 250;
        /// <summary>
        /// Warble modulation frequency and deviation both start at 5, inside their 1 to 40 sliders.
        /// </summary>
        private int m_warbleFrequency = 5;
        private int m_warbleDeviation = 5;
        private FrequencyJumpStrategy m_frequencyJumpStrategy = FrequencyJumpStrategy.None;
        /// <summary>
        /// 0 means the level is not lowered on a frequency change; the slider allows 0 to 50.
        /// </summary>
        private int m_intensityDecreaseOnFrequencyChange = 0;
        private bool m_autoPresent = true;
        private bool m_stopMaskingOnFrequencyChange;
        private bool m_autoLockMaskingLevel;
        /// <summary>
        /// Left null here and created on first read by the AutoAudiometrySettings getter.
        /// </summary>
        private AutoAudiometrySettings m_autoAudiometrySettings;
        private TestAudioMode m_testAudioMode = TestAudioMode.Unweighted;

        [Group("StartUp_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(0, 70, 5)]
        [Label("DefaultLevel_Desc")]
        public int DefaultLevel
        {
            get => m_defaultLevel;
            set => SetProperty(value, ref m_defaultLevel);
        }

        [Group("StartUp_Group")]
        [Label("DefaultOutput_Desc")]
        [AvailableValuesResolver("Common.Config.TestSettings.Common.AvailableOutputsHelper", nameof(global::Common.Config.TestSettings.Common.AvailableOutputsHelper.TransducerOutputs))]
        public OutputType DefaultOutputType
        {
            get => m_defaultOutputType;
            set => SetProperty(value, ref m_defaultOutputType);
        }

        [Group("Signal_Group")]
        [AvailableValues(
            SignalType.Tone,
            SignalType.Warble)]
        [View(ViewType.ListRadioButton)]
        [Label("DefaultSignal_Desc")]
        public SignalType DefaultSignalType
        {
            get => m_defaultSignalType;
            set => SetProperty(value, ref m_defaultSignalType);
        }

        [Group("Signal_Group")]
        [Label("DefaultPulseType_Desc")]
        [AvailableValues(
            PulseType.Short,
            PulseType.Long)]
        public PulseType DefaultPulseType
        {
            get => m_defaultPulseType;
            set => SetProperty(value, ref m_defaultPulseType);
        }

        /// <summary>
        /// Milliseconds of tone per pulse, 50 to 1000 on the slider; only Supervisor access sees
        /// it.
        /// </summary>
        [Group("Signal_Group")]
        [Label("PulseOnTime_Desc")]
        [View(ViewType.Slider, 50, 1000, 1, 50, false)]
        [AccessLevel(AccessLevel.Supervisor)]
        public int PulseOnTime
        {
            get => m_pulseOnTime;
            set => SetProperty(value, ref m_pulseOnTime);
        }

        [Group("Signal_Group")]
        [Label("PulseOffTime_Desc")]
        [View(ViewType.Slider, 50, 1000, 1, 50, false)]
        [AccessLevel(AccessLevel.Supervisor)]
        public int PulseOffTime
        {
            get => m_pulseOffTime;
            set => SetProperty(value, ref m_pulseOffTime);
        }

        [Group("Signal_Group")]
        [Label("Warble Modulation Frequency")]
        [View(ViewType.Slider, 1, 40, 1, 1, false)]
        [AccessLevel(AccessLevel.Technician)]
        public int WarbleModulationFrequency
        {
            get => m_warbleFrequency;
            set => SetProperty(value, ref m_warbleFrequency);
        }

        /// <summary>
        /// Percentage deviation of the warble; only Technician access can change it, like the
        /// modulation frequency above.
        /// </summary>
        [Group("Signal_Group")]
        [Label("Warble Deviation (%)")]
        [View(ViewType.Slider, 1, 40, 1, 1, false)]
        [AccessLevel(AccessLevel.Technician)]
        public int WarbleDeviationPercent
        {
            get => m_warbleDeviation;
            set => SetProperty(value, ref m_warbleDeviation);
        }

        [Group("Signal_Group")]
        [Label("dBWeighting")]
        [AvailableValues(TestAudioMode.Unweighted, TestAudioMode.AmplitudeNoPost)]
        [AccessLevel(AccessLevel.Supervisor)]
        public TestAudioMode TestAudioMode
        {
            get => m_testAudioMode;
            set => SetProperty(value, ref m_testAudioMode);
        }
        [Group("Signal_Group")]
        [Label("StopMaskingOnFrequencyChange")]
        public bool StopMaskingOnFrequencyChange
        {
            get => m_stopMaskingOnFrequencyChange;
            set => SetProperty(value, ref m_stopMaskingOnFrequencyChange);
        }
        [Group("Signal_Group")]
        [Label("AutoLockMaskingLevel")]
        public bool AutoLockMaskingLevel
        {
            get => m_autoLockMaskingLevel;
            set => SetProperty(value, ref m_autoLockMaskingLevel);
        }

        [Group("Keyboard_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 2, 5)]
        [Label("LevelUnits_Desc")]
        public int LevelUnits
        {
            get => m_levelUnits;
            set => SetProperty(value, ref m_levelUnits);
        }

        [Group("Keyboard_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 2, 3, 4)]
        [Label("LevelUnitUpStep_Desc")]
        public int LevelUnitUpStep
        {
            get => m_levelUnitUpStep;
            set => SetProperty(value, ref m_levelUnitUpStep);
        }

        [Group("Keyboard_Group")]
        [View(ViewType.ComboBox)]
        [AvailableValues(1, 2, 3, 4)]
        [Label("LevelUnitDownStep_Desc")]
        public int LevelUnitDownStep
        {
            get => m_levelUnitDownStep;
            set => SetProperty(value, ref m_levelUnitDownStep);
        }

        [Group("Keyboard_Group")]
        [Label("ReverseKeyboardArrows_Desc")]
        public bool ReverseArrows
        {
            get => m_reverseArrows;
            set => SetProperty(value, ref m_reverseArrows);
        }
        [Group("SignalStart_Group")]
        [Label("UseArrows_Desc")]
        public bool AutoPresent
        {
            get => m_autoPresent;
            set => SetProperty(value, ref m_autoPresent);
        }
        [Group("SignalStart_Group")]
        [Label("ArrowsDelay_Desc")]
        [View(ViewType.Slider, 50, 1000, 50)]
        public int AutoPresentDelay
        {
            get => m_autoPresentDelay;
            set => SetProperty(value, ref m_autoPresentDelay);
        }
        [Group("SignalStart_Group")]
        [Label("ReversePresentInterrupt_Desc")]
        public bool ReversePresentInterrupt
        {
            get => m_reversePresentInterrupt;
            set => SetProperty(value, ref m_reversePresentInterrupt);
        }

        [Group("Store_Group")]
        [Label("AutoRecored_Desc")]
        public bool AutoRecord
        {
            get => m_autoRecord;
            set
            {
                // Acts only when SetProperty reports a change. Switching AutoRecord off leaves the
                // jump strategy as it is.
                if (SetProperty(value, ref m_autoRecord))
                {
                    if (m_autoRecord)
                    {
                        //Auto record cannot be combined with a frequency jump strategy.
                        FrequencyJumpStrategy = FrequencyJumpStrategy.None;
                    }
                }
            }
        }

        [Group("Store_Group")]
        [Label("IntensityDecreaseOnFrequencyChange_Desc")]
        [View(ViewType.Slider, 0, 50, 5)]
        public int IntensityDecreaseOnFrequencyChange
        {
            get => m_intensityDecreaseOnFrequencyChange;
            set => SetProperty(value, ref m_intensityDecreaseOnFrequencyChange);
        }

        [Group("Store_Group")]
        [Label("JumpStrategy_Desc")]
        [ExcludedValues(FrequencyJumpStrategy.Undefined)]
        public FrequencyJumpStrategy FrequencyJumpStrategy
        {
            get => m_frequencyJumpStrategy;
            set
            {
                // Only FasterOnFrequencyChange and SlowerOnFrequencyChange turn AutoRecord off;
                // None and the other strategies leave it alone. The two setters cannot loop:
                // assigning AutoRecord false does not touch the strategy, and AutoRecord's reset
                // to None falls into the default case here. For example, with AutoRecord true,
                // choosing SlowerOnFrequencyChange sets AutoRecord to false; setting AutoRecord
                // true again puts the strategy back to None.
                if (SetProperty(value, ref m_frequencyJumpStrategy))
                {
                    switch (m_frequencyJumpStrategy)
                    {
                        case FrequencyJumpStrategy.FasterOnFrequencyChange:
                        case FrequencyJumpStrategy.SlowerOnFrequencyChange:
                            AutoRecord = false;
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        [Group("SilentKey_Group")]
        [Label("UseSilentKeys_Desc")]
        public bool UseSilentKeys
        {
            get => m_useSilentKeys;
            set => SetProperty(value, ref m_useSilentKeys);
        }

        [Group("SilentKey_Group")]
        [Label("SilentKeyArrowMode_Desc")]
        [AvailableValues(SilentKeyArrowMode.Normal, SilentKeyArrowMode.NoAutoSignal, SilentKeyArrowMode.NoArrows)]
        [View(ViewType.ListRadioButton)]
        public SilentKeyArrowMode SilentKeyArrowMode
        {
            get => m_silentKeyArrowMode;
            set => SetProperty(value, ref m_silentKeyArrowMode);
        }
        [Group("SilentKey_Group")]
        [Label("AutoDeactivate_Desc")]
        public bool AutoDeactivateSilentKeys
        {
            get => m_autoDeactivateSilentKeys;
            set => SetProperty(value, ref m_autoDeactivateSilentKeys);
        }

        [Group("Advanced_Group")]
        [AvailableValues(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [View(ViewType.ListCheckbox)]
        [Label("PtaFrequencies_Desc")]
        [AccessLevel(AccessLevel.Supervisor)]
        public AsyncObservableCollection<int> PTAFrequencies
        {
            // The setter swaps the whole collection; ticking or unticking frequencies in an
            // existing collection does not pass through SetProperty.
            get => m_ptaFrequencies;
            set => SetProperty(value, ref m_ptaFrequencies);
        }

        [Group("Advanced_Group")]
        [AvailableValues(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
        [View(ViewType.ListCheckbox)]
        [Label("HFAFrequencies_Desc")]
        [AccessLevel(AccessLevel.Supervisor)]
        public AsyncObservableCollection<int> HFAFrequencies
        {
            get => m_hfaFrequencies;
            set => SetProperty(value, ref m_hfaFrequencies);
        }

        [DoNotShow]
        public AutoAudiometrySettings AutoAudiometrySettings
        {
            // Created on first read, so callers never get null; assigning null gives a fresh
            // default on the next read.
            get => m_autoAudiometrySettings ?? (m_autoAudiometrySettings = new AutoAudiometrySettings());
            set => SetProperty(value, ref m_autoAudiometrySettings);
        }
    }

}

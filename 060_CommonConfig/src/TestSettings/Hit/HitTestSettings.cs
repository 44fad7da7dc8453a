/*
 * Holds Hit objective test and auto-run settings: the auto test level, and for each of the
 * reference test gain, harmonic distortion, input/output and attack/release tests, a
 * FrequencyToUse mode plus a custom frequency list. Each mode setter raises an extra notification
 * for its computed Is…CustomFrequenciesEnabled flag, and VisibilityBinding ties each custom list's
 * visibility to that flag. The flags are JsonIgnore and always recomputed from the mode. The
 * custom lists carry JsonProperty, so Json.NET can write them even where the setter is private.
 * AutoRunTests holds the TestIds to run automatically.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Hit
{
    public class HitTestSettings : Settings
    {
        #region --- Variables ---

        /// <summary>
        /// The default of 60 is one of AutoTestLevel's two offered values (50, 60).
        /// </summary>
        private int m_autoTestLevel = 60;

        #region Objective Test Settings

        /// <summary>
        /// Each mode default is one of its property's offered values: Hfa here, Auto for harmonic
        /// distortion, and Agc for input/output and attack/release.
        /// </summary>
        private FrequencyToUse m_refTestGainFrequencyToUse = FrequencyToUse.Hfa;
        /// <summary>
        /// Each custom list starts empty rather than null and is edited in place, since its getter
        /// hands out this instance.
        /// </summary>
        private IObservableCollection<int> m_refTestGainCustomFrequencies = new ObservableCollection<int>();

        /// <summary>
        /// The default of 3 lies within the 1–5 slider range of HarmonicDistortionNumber.
        /// </summary>
        private int m_harmonicDistortionNumber = 3;
        private FrequencyToUse m_harmonicDistortionFrequencyToUse = FrequencyToUse.Auto;
        private IObservableCollection<int> m_harmonicDistortionCustomFrequencies = new ObservableCollection<int>();

        private FrequencyToUse m_inputOutputFrequencyToUse = FrequencyToUse.Agc;
        private IObservableCollection<int> m_inputOutputCustomFrequencies = new ObservableCollection<int>();
        private int m_inputOutputStartLevel = 50;
        private bool m_inputOutputUseTrueRms;

        private FrequencyToUse m_attackReleaseFrequencyToUse = FrequencyToUse.Agc;
        private IObservableCollection<int> m_attackReleaseCustomFrequencies = new ObservableCollection<int>();

        #endregion //Objective Test Settings

        #region --- Auto Tests Settings ---
        
        /// <summary>
        /// A plain List, so adding or removing TestIds in place raises no notification; only
        /// replacing the whole list through the setter goes through SetProperty.
        /// </summary>
        private List<TestId> m_autoRunTests = new List<TestId>();

        #endregion //Auto Tests Settings

        #endregion //Variables

        #region --- Constructor ---

        /// <summary>
        /// Empty: every default comes from the field initializers.
        /// </summary>
        public HitTestSettings()
        {
        }

        #endregion //Constructor

        #region --- Properties ---

        #region Global Settings

        [Group("AutoTest_Group")]
        [Label("TestLevel_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(50, 60)]
        public int AutoTestLevel
        {
            get { return m_autoTestLevel; }
            set { SetProperty(value, ref m_autoTestLevel); }
        }

        #endregion Global Settings

        #region Objective test settings

        #region Ref Test Gain

        [Group("RefTestGain_Group")]
        [Label("FrequencyToUse_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(FrequencyToUse.Hfa, FrequencyToUse.Custom)]
        public FrequencyToUse RefTestGainFrequencyToUse
        {
            get { return m_refTestGainFrequencyToUse; }
            set
            {
                // When SetProperty returns true, the dependent flag is announced as well, because
                // the flag has no setter of its own. For example, switching from Hfa to Custom
                // turns IsRefTestGainCustomFrequenciesEnabled true and should reveal the custom
                // list.
                if (SetProperty(value, ref m_refTestGainFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsRefTestGainCustomFrequenciesEnabled));
                }
            }
        }

        /// <summary>
        /// Computed from the mode on every read; JsonIgnore keeps it out of saved settings.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public bool IsRefTestGainCustomFrequenciesEnabled => RefTestGainFrequencyToUse == FrequencyToUse.Custom;

        [Group("RefTestGain_Group")]
        [Label("CustomFrequencies_Desc")]
        [View(ViewType.IntList, 125, 12500)]
        [VisibilityBinding(nameof(IsRefTestGainCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> RefTestGainCustomFrequencies
        {
            get { return m_refTestGainCustomFrequencies; }
            // Private, but the JsonProperty attribute lets Json.NET assign it when loading.
            private set { m_refTestGainCustomFrequencies = value; }
        }

        #endregion //Ref Test Gain

        #region Harmonic Distortion

        /// <summary>
        /// Slider from 1 to 5 in steps of 1, at Technician access level.
        /// </summary>
        [Group("HarmonicDistortion_Group")]
        [Label("THD Number")]
        [View(ViewType.Slider, 1, 5, 1)]
        [AccessLevel(AccessLevel.Technician, false)]
        public int HarmonicDistortionNumber
        {
            get { return m_harmonicDistortionNumber; }
            set { SetProperty(value, ref m_harmonicDistortionNumber); }
        }

        [Group("HarmonicDistortion_Group")]
        [Label("FrequencyToUse_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(FrequencyToUse.Auto, FrequencyToUse.Custom)]
        [AvailableValueNames("Auto")]
        public FrequencyToUse HarmonicDistortionFrequencyToUse
        {
            get { return m_harmonicDistortionFrequencyToUse; }
            set
            {
                // Same pattern as RefTestGainFrequencyToUse: the flag notification is raised only
                // when the mode actually changes.
                if (SetProperty(value, ref m_harmonicDistortionFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsHarmonicDistortionCustomFrequenciesEnabled));
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public bool IsHarmonicDistortionCustomFrequenciesEnabled => HarmonicDistortionFrequencyToUse == FrequencyToUse.Custom;

        [Group("HarmonicDistortion_Group")]
        [Label("CustomFrequencies_Desc")]
        [View(ViewType.IntList, 125, 12500)]
        [VisibilityBinding(nameof(IsHarmonicDistortionCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> HarmonicDistortionCustomFrequencies
        {
            get { return m_harmonicDistortionCustomFrequencies; }
            // Unlike the other three custom lists, this setter is public, and it sends no change
            // notification.
            set { m_harmonicDistortionCustomFrequencies = value; }
        }

        #endregion //Harmonic Distortion 

        #region Input Output

        [Group("InputOutput_Group")]
        [Label("FrequencyToUse_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(FrequencyToUse.Agc, FrequencyToUse.Custom)]
        public FrequencyToUse InputOutputFrequencyToUse
        {
            get { return m_inputOutputFrequencyToUse; }
            set
            {
                // Raises IsInputOutputCustomFrequenciesEnabled only when the mode changes, so the
                // visibility binding re-reads it.
                if (SetProperty(value, ref m_inputOutputFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsInputOutputCustomFrequenciesEnabled));
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public bool IsInputOutputCustomFrequenciesEnabled => InputOutputFrequencyToUse == FrequencyToUse.Custom;

        [Group("InputOutput_Group")]
        [Label("CustomFrequencies_Desc")]
        [View(ViewType.IntList, 125, 12500)]
        [VisibilityBinding(nameof(IsInputOutputCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> InputOutputCustomFrequencies
        {
            get { return m_inputOutputCustomFrequencies; }
            private set { m_inputOutputCustomFrequencies = value; }
        }

        /// <summary>
        /// Marked DoNotShow along with InputOutputUseTrueRMS, so both are set only from code or
        /// stored settings.
        /// </summary>
        [DoNotShow]
        public int InputOutputStartLevel
        {
            get { return m_inputOutputStartLevel; }
            set { SetProperty(value, ref m_inputOutputStartLevel); }
        }

        [DoNotShow]
        public bool InputOutputUseTrueRMS
        {
            get { return m_inputOutputUseTrueRms; }
            set { SetProperty(value, ref m_inputOutputUseTrueRms); }
        }

        #endregion //Input Output

        #region Attack Release

        [Group("AttackRelease_Group")]
        [Label("FrequencyToUse_Desc")]
        [View(ViewType.ListRadioButton)]
        [AvailableValues(FrequencyToUse.Agc, FrequencyToUse.Custom)]
        public FrequencyToUse AttackReleaseFrequencyToUse
        {
            get { return m_attackReleaseFrequencyToUse; }
            set
            {
                // Raises IsAttackReleaseCustomFrequenciesEnabled only when the mode changes, so
                // the visibility binding re-reads it.
                if (SetProperty(value, ref m_attackReleaseFrequencyToUse))
                {
                    OnPropertyChanged(nameof(IsAttackReleaseCustomFrequenciesEnabled));
                }
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public bool IsAttackReleaseCustomFrequenciesEnabled => AttackReleaseFrequencyToUse == FrequencyToUse.Custom;

        [Group("AttackRelease_Group")]
        [Label("CustomFrequencies_Desc")]
        [View(ViewType.IntList, 125, 12500)]
        [VisibilityBinding(nameof(IsAttackReleaseCustomFrequenciesEnabled))]
        [JsonProperty]
        public IObservableCollection<int> AttackReleaseCustomFrequencies
        {
            get { return m_attackReleaseCustomFrequencies; }
            private set { m_attackReleaseCustomFrequencies = value; }
        }

        #endregion //Attack Release

        #endregion Objective Test Settings

        #region --- Auto Tests Settings ---

        /// <summary>
        /// Replacing the list notifies through SetProperty, but changes made to its contents do
        /// not.
        /// </summary>
        [DoNotShow]
        public List<TestId> AutoRunTests
        {
            get { return m_autoRunTests; }
            set { SetProperty(value, ref m_autoRunTests); }
        }

        #endregion //Auto Tests Settings

        #endregion //Properties

    }
}

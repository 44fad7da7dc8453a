/*
 * Speech recognition test settings whose list of offered SRT calculation methods follows the
 * linked norm curve settings. Norm is offered only while those settings are non-null and not
 * IsEmpty. The list is rebuilt when the link is assigned and whenever the linked object reports a
 * new SelectedCurve, and a selected method that drops out of the list falls back to FullSent. The
 * link is not serialized; AudSettings sets it after deserialization.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;

using JetBrains.Annotations;

using Newtonsoft.Json;

using static Common.Config.Attributes.ViewType;

namespace Common.Config.TestSettings.Aud.SpeechRecognition
{
    public class SpeechRecognitionSettings : BaseSpeechSettings
    {
        public SpeechRecognitionSettings()
        {
            // Overrides the base default of true; it runs after the base field initializers, so a
            // new instance starts with auto-play off until deserialization or a setter changes it.
            m_autoPlayNextWord = false;
        }

        /// <summary>
        /// Created lazily and then edited in place rather than replaced, so the same instance is
        /// always returned; it is typed as object for the settings view.
        /// </summary>
        private ObservableCollection<object> m_srtCalculationMethods;
        private SpeechNormCurveSettings m_speechNormSettings;
        private bool m_reverseArrows;
        private bool m_resetAtRetestLevel = true;
        private SrtCalcualtionMethod m_srtCalcualtionMethod = SrtCalcualtionMethod.FullSent;
        private bool m_showOnlyCurrentScore = true;
        private DefaultSpeechLevelMethod m_defaultLevelMethod = DefaultSpeechLevelMethod.Pta;

        /// <summary>
        /// Norm curve is dynamical from GirneralSpeechSettings
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        [CanBeNull]
        internal SpeechNormCurveSettings SpeechNormSettings
        {
            get { return m_speechNormSettings; }
            set
            {
                // Re-assigning the same instance does nothing, which keeps the handler from being
                // attached twice.
                if (m_speechNormSettings == value)
                    return;
                if (m_speechNormSettings != null)
                {
                    // Detaches from the old object before switching, so the old object stops
                    // driving this list.
                    m_speechNormSettings.PropertyChanged -= OnSpeechNormSettingsPropChanged;
                }
                m_speechNormSettings = value;
                if (m_speechNormSettings != null)
                {
                    m_speechNormSettings.PropertyChanged += OnSpeechNormSettingsPropChanged;
                }
                // The rebuild runs on every change of link, including a change to null, which
                // removes Norm.
                UpdateSrtCalculationMethods();
            }
        }

        [Group("StartUp_Group")]
        [View(ComboBox)]
        [AvailableValues(
            DefaultSpeechLevelMethod.Default,
            DefaultSpeechLevelMethod.Pta,
            DefaultSpeechLevelMethod.PtaPlus20,
            DefaultSpeechLevelMethod.PtaPlus25,
            DefaultSpeechLevelMethod.PtaPlus30,
            DefaultSpeechLevelMethod.PtaPlus40,
            DefaultSpeechLevelMethod.PtaPlus50,
            DefaultSpeechLevelMethod.PtaDiv2Plus50)]
        [Label("DefalutLevelMethod_Desc")]
        [AccessLevel(AccessLevel.User, false)]
        public DefaultSpeechLevelMethod DefaultLevelMethod
        {
            get { return m_defaultLevelMethod; }
            set { SetProperty(value, ref m_defaultLevelMethod); }
        }

        [Group("Scoring_Group")]
        [Label("ResetAtRetestLevel_Desc")]
        public bool ResetAtRetestLevel
        {
            get { return m_resetAtRetestLevel; }
            set { SetProperty(value, ref m_resetAtRetestLevel); }
        }

        [Group("Scoring_Group")]
        [Label("SrtCalculationMethod_Desc")]
        [AvailableValuesProperty(nameof(AvailableSrtCalculationMethods))]
        [AccessLevel(AccessLevel.User, false)]
        public SrtCalcualtionMethod SrtCalcualtionMethod
        {
            get { return m_srtCalcualtionMethod; }
            set { SetProperty(value, ref m_srtCalcualtionMethod); }
        }

        private void UpdateSrtCalculationMethods()
        {
            if (m_srtCalculationMethods == null)
            {
                m_srtCalculationMethods = new ObservableCollection<object>
                {
                    SrtCalcualtionMethod.FullSent,
                    SrtCalcualtionMethod.HalfKey,
                    SrtCalcualtionMethod.Keys
                };
            }

            // Example: settings with a curve (not IsEmpty) add Norm once, giving FullSent,
            // HalfKey, Keys, Norm. Null or empty settings remove it, and removing an absent item
            // does nothing.
            if (m_speechNormSettings != null &&
                !m_speechNormSettings.IsEmpty)
            {
                if (
                    !m_srtCalculationMethods.Contains(
                        SrtCalcualtionMethod.Norm))
                {
                    m_srtCalculationMethods.Add(
                        SrtCalcualtionMethod.Norm);
                }
            }
            else
            {
                m_srtCalculationMethods.Remove(
                    SrtCalcualtionMethod.Norm);
            }

            OnPropertyChanged(nameof(AvailableSrtCalculationMethods));
            // Checked after the list is settled: if Norm was selected and has just been removed,
            // the property setter resets the choice to FullSent and notifies.
            if (!m_srtCalculationMethods.Contains(SrtCalcualtionMethod))
            {
                SrtCalcualtionMethod = SrtCalcualtionMethod.FullSent; // Default
            }
        }

        /// <summary>
        /// Only a SelectedCurve change from a SpeechNormCurveSettings sender triggers a rebuild;
        /// other property names are ignored.
        /// </summary>
        private void OnSpeechNormSettingsPropChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(SpeechNormCurveSettings.SelectedCurve):
                    var speechNormSettings = sender as SpeechNormCurveSettings;
                    if (speechNormSettings != null)
                    {
                        UpdateSrtCalculationMethods();
                    }
                    break;
            }
        }

        [DoNotShow]
        [JsonIgnore]
        public IList<object> AvailableSrtCalculationMethods
        {
            get
            {
                // The first read builds the list even if SpeechNormSettings was never assigned,
                // giving the three methods without Norm.
                if (m_srtCalculationMethods == null)
                {
                    UpdateSrtCalculationMethods();
                }
                return m_srtCalculationMethods;
            }
        }

        [Group("Scoring_Group")]
        [Label("ShowOnlyCurrentScore_Desc")]
        public bool ShowOnlyCurrentScore
        {
            get { return m_showOnlyCurrentScore; }
            set { SetProperty(value, ref m_showOnlyCurrentScore); }
        }

        [Group("Keyboard_Group")]
        [Label("ReverseKeyboardArrows_Desc")]
        public bool ReverseArrows
        {
            get { return m_reverseArrows; }
            set { SetProperty(value, ref m_reverseArrows); }
        }
    }
}

/*
 * Word recognition test settings built on the shared speech base. They add the score calculation
 * method, keyboard arrow direction, auto-advance controls and whether SRT is shown on the graph.
 * The constructor raises the inherited default level to 60, the default level method starts at
 * PtaPlus40, and every setter goes through SetProperty.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Enums;

using static Common.Config.Attributes.ViewType;

namespace Common.Config.TestSettings.Aud.WordRecognition
{
    public class WordRecognitionSettings : BaseSpeechSettings
    {
        public WordRecognitionSettings()
        {
            // Runs after the base initializer that sets 30, so new instances start at 60; a
            // deserialized value still replaces it.
            m_defaultLevel = 60;
        }

        private bool m_autoAdvanceGroup;
        private bool m_reverseArrows;
        private WrCalcualtionMethod m_wrCalcualtionMethod = WrCalcualtionMethod.BestDiff;
        private bool m_showSrtOnGraph = true;
        /// <summary>
        /// Default 25; the slider for AutoAdvanceLimit is declared as 1 to 50 in steps of 1, while
        /// the setter accepts any int.
        /// </summary>
        private int m_autoAdvanceLimit = 25;
        private DefaultSpeechLevelMethod m_defaultLevelMethod = DefaultSpeechLevelMethod.PtaPlus40;

        /// <summary>
        /// Excludes only Undefined, rather than listing the allowed methods as
        /// SpeechRecognitionSettings does.
        /// </summary>
        [Group("StartUp_Group")]
        [View(ComboBox)]
        [ExcludedValues(
            DefaultSpeechLevelMethod.Undefined)]
        [Label("DefalutLevelMethod_Desc")]
        [AccessLevel(AccessLevel.User, false)]
        public DefaultSpeechLevelMethod DefaultLevelMethod
        {
            get { return m_defaultLevelMethod; }
            set { SetProperty(value, ref m_defaultLevelMethod); }
        }

        [Group("Scoring_Group")]
        [Label("WrCalculationMethod_Desc")]
        [AvailableValues(
            WrCalcualtionMethod.LastWord,
            WrCalcualtionMethod.BestWord,
            WrCalcualtionMethod.BestDiff)]
        [AccessLevel(AccessLevel.User, false)]
        public WrCalcualtionMethod WrCalcualtionMethod
        {
            get { return m_wrCalcualtionMethod; }
            set { SetProperty(value, ref m_wrCalcualtionMethod); }
        }

        [Group("Keyboard_Group")]
        [Label("ReverseKeyboardArrows_Desc")]
        public bool ReverseArrows
        {
            get { return m_reverseArrows; }
            set { SetProperty(value, ref m_reverseArrows); }
        }

        [Group("AutoPlay_Group")]
        [View(Slider, 1, 50, 1)]
        [Label("AutoAdvanceLimit")]
        [AccessLevel(AccessLevel.User, false)]
        public int AutoAdvanceLimit
        {
            get { return m_autoAdvanceLimit; }
            set { SetProperty(value, ref m_autoAdvanceLimit); }
        }

        [Group("AutoPlay_Group")]
        [Label("AutoAdvanceGroup_Desc")]
        public bool AutoAdvanceGroup
        {
            get { return m_autoAdvanceGroup; }
            set { SetProperty(value, ref m_autoAdvanceGroup); }
        }

        [Group("View_Group")]
        [Label("ShowSrtOnGraph_Desc")]
        public bool ShowSrtOnGraph
        {
            get { return m_showSrtOnGraph; }
            set { SetProperty(value, ref m_showSrtOnGraph); }
        }
    }
}

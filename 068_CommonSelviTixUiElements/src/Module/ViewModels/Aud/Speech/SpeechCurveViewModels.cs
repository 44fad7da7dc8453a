/*
 * Wraps one speech curve's data for a graph, with the audiometry settings used to draw it. It adds
 * a name, a colour and a highlight flag that views can bind to. Description, Color and
 * IsHighlighted raise change notices through SetProperty, while the data and settings are fixed at
 * construction. The two subclasses only narrow the data to word recognition or speech recognition
 * curve data, reading it back from the base property by a cast.
 */
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Speech
{
    /// <summary>
    /// One speech curve (score over presentation level) on a speech graph, drawn with the audiometry
    /// settings' symbols.
    /// </summary>
    public class SpeechCurveViewModel : PropertyChangeHelper, ICurveViewModel
    {
        private Color? m_color;
        private bool m_isHighlighted;
        private string m_description;

        public SpeechCurveViewModel(SpeechCurveData speechCurveData, AudSettings audSettings, string description)
        {
            SpeechCurveData = speechCurveData;
            AudSettings = audSettings;
            // Of the three bindable values, only the description is set here; the colour starts
            // null and the highlight starts false.
            m_description = description;
        }

        public SpeechCurveData SpeechCurveData { get; }

        public AudSettings AudSettings { get; }

        /// <summary>
        /// The curve's name in legends and editors.
        /// </summary>
        public string Description
        {
            get => m_description;
            set => SetProperty(value, ref m_description);
        }

        public Color? Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }
    }

    /// <summary>
    /// A word recognition curve.
    /// </summary>
    public class WordRecognitionCurveViewModel : SpeechCurveViewModel
    {
        public WordRecognitionCurveViewModel(WordRecognitionCurveData wordRecognitionCurveData, AudSettings audSettings, string description)
            : base(wordRecognitionCurveData, audSettings, description)
        {
        }

        /// <summary>
        /// The cast cannot fail: SpeechCurveData is get-only and this class's constructor passes it
        /// a WordRecognitionCurveData. Null data comes back as null.
        /// </summary>
        public WordRecognitionCurveData WordRecognitionCurveData => (WordRecognitionCurveData)SpeechCurveData;
    }

    /// <summary>
    /// A speech recognition threshold curve.
    /// </summary>
    public class SpeechRecognitionCurveViewModel : SpeechCurveViewModel
    {
        public SpeechRecognitionCurveViewModel(SpeechRecognitionCurveData speechRecognitionCurveData, AudSettings audSettings, string description)
            : base(speechRecognitionCurveData, audSettings, description)
        {
        }

        /// <summary>
        /// Holds for the same reason: the constructor only accepts SpeechRecognitionCurveData for
        /// the get-only base property.
        /// </summary>
        public SpeechRecognitionCurveData SpeechRecognitionCurveData => (SpeechRecognitionCurveData)SpeechCurveData;
    }
}

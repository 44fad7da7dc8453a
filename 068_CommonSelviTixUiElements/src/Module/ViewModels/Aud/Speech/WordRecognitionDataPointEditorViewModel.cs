using System.Linq;
using Common.Data.Aud.Speech;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Speech
{
    /// <summary>
    /// One presentation level of a speech curve in the data editor: its score, typed in. A score
    /// makes or updates the curve's point at the level; clearing it removes the point.
    /// </summary>
    public class WordRecognitionDataPointEditorViewModel : PropertyChangeHelper
    {
        private readonly SpeechCurveData m_curveData;

        public WordRecognitionDataPointEditorViewModel(int level, SpeechCurveData curveData)
        {
            Level = level;
            m_curveData = curveData;
        }

        public int Level { get; }

        public double? Score
        {
            get => Point?.HasScore() == true ? Point.Score : (double?)null;
            set
            {
                var point = Point;
                if (value.HasValue)
                {
                    if (point == null)
                        m_curveData.Add(point = new SpeechDataPoint { Level = Level });
                    point.FixedScore = value;
                }
                else if (point != null)
                    m_curveData.Remove(point);
                OnPropertyChanged();
            }
        }

        private SpeechDataPoint Point => m_curveData?.FirstOrDefault(p => p.Level == Level);
    }
}

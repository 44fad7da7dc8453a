using System.Linq;
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.Speech
{
    /// <summary>
    /// The speech points of one ear; the point being tested and the last one scored.
    /// </summary>
    public class SpeechCurveData : BaseMaskedAudiometryCurveData<SpeechDataPoint>
    {
        private SpeechDataPoint m_currentDataPoint;
        private ThresholdType m_thresholdType = ThresholdType.Threshold;

        public ThresholdType ThresholdType
        {
            get => m_thresholdType;
            set
            {
                if (!IsReadOnly)
                    SetProperty(value, ref m_thresholdType);
            }
        }

        /// <summary>
        /// Measured with both ears at once.
        /// </summary>
        [JsonIgnore]
        public bool IsBinaural => Earside == Earside.Both;

        [JsonIgnore]
        public SpeechDataPoint CurrentDataPoint
        {
            get => m_currentDataPoint;
            set
            {
                if (SetProperty(value, ref m_currentDataPoint))
                    OnPropertyChanged(nameof(LastScoredDataPoint));
            }
        }

        /// <summary>
        /// The current point when it has a score, else the last point that has one.
        /// </summary>
        [JsonIgnore]
        public SpeechDataPoint LastScoredDataPoint =>
            m_currentDataPoint != null && m_currentDataPoint.HasScore() ? m_currentDataPoint : this.LastOrDefault(p => p.HasScore());
    }
}

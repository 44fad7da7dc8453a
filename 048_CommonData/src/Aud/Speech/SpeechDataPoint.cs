using System;
using System.Linq;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.Speech
{
    /// <summary>
    /// The words presented at one level (and masking level), scored as the share repeated correctly;
    /// a fixed score and word count, when entered, stand in for the words.
    /// </summary>
    public class SpeechDataPoint : AsyncObservableDataCollection<SpeechWord>
    {
        private int m_level;
        private int? m_maskingLevel;
        private double? m_fixedScore;
        private int? m_fixedWordCount;
        private AudStatus m_status = AudStatus.Heard;

        public int Level
        {
            get => m_level;
            set => SetProperty(value, ref m_level);
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MaskingLevel
        {
            get => m_maskingLevel;
            set
            {
                if (SetProperty(value, ref m_maskingLevel))
                    OnPropertyChanged(nameof(IsMasked));
            }
        }

        [JsonIgnore]
        public bool IsMasked => m_maskingLevel.HasValue;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? FixedScore
        {
            get => m_fixedScore;
            set => SetProperty(value, ref m_fixedScore);
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? FixedWordCount
        {
            get => m_fixedWordCount;
            set => SetProperty(value, ref m_fixedWordCount);
        }

        public AudStatus Status
        {
            get => m_status;
            set => SetProperty(value, ref m_status);
        }

        [JsonIgnore]
        public double Score => GetScore();

        /// <summary>
        /// Whether there is a score: a fixed one, or words presented.
        /// </summary>
        public bool HasScore() => m_fixedScore.HasValue || Count > 0;

        /// <summary>
        /// The score in percent: the fixed score, else the share of correct words (0 without words).
        /// </summary>
        public double GetScore()
        {
            if (m_fixedScore.HasValue)
                return m_fixedScore.Value;
            int count = Count;
            return count == 0 ? 0 : 100.0 * this.Count(w => w.IsCorrect) / count;
        }

        /// <summary>
        /// The number of words the score stands for: the fixed word count, else the words presented.
        /// </summary>
        public int GetCount() => m_fixedWordCount ?? Count;

        public int GetCorrectCount() =>
            m_fixedScore.HasValue ? (int)Math.Round(m_fixedScore.Value * GetCount() / 100) : this.Count(w => w.IsCorrect);

        /// <summary>
        /// The number of words the score stands for, null when it is not known.
        /// </summary>
        public int? GetRealCount() => Count > 0 ? Count : m_fixedWordCount;
    }
}

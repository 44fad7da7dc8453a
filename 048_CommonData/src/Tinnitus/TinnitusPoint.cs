/*
 * Holds one tinnitus match as observable data, with its pitch, level, matching success and
 * transducer data. Each setter goes through SetProperty of the ObservableData base, so change
 * handling is left to that base.
 */
using Common.Data.Aud.Common;
using Common.Data.Helpers;

namespace Common.Data.Tinnitus
{
    /// <summary>
    /// One tinnitus match: the matched pitch and levels, how well it matched, and the transducer used.
    /// </summary>
    public class TinnitusPoint : ObservableData
    {
        /// <summary>
        /// Frequency is nullable, so a point can exist without a matched pitch.
        /// </summary>
        private int? m_frequency;
        private TinnitusLevel m_level;
        private TinnitusMatchingSuccess m_matchingSuccess;
        private TransducerData m_transducerData;

        public int? Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency);
        }

        public TinnitusLevel Level
        {
            get => m_level;
            set => SetProperty(value, ref m_level);
        }

        public TinnitusMatchingSuccess MatchingSuccess
        {
            get => m_matchingSuccess;
            set => SetProperty(value, ref m_matchingSuccess);
        }

        public TransducerData TransducerData
        {
            get => m_transducerData;
            set => SetProperty(value, ref m_transducerData);
        }
    }
}

/*
 * Frequency-response curve: probe points from HitProbeCurveData plus optional lower and upper
 * frequency limits, from which Range is derived.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;

namespace Common.Data.Hit.FrequencyResponse
{
    public class FrequencyResponseCurveData : HitProbeCurveData
    {
        #region [FIELDS]

        private int? m_minFrequency;
        private int? m_maxFrequency;

        #endregion

        #region [CON- / DESTRUCTION]

        public FrequencyResponseCurveData()
        { 
        }

        /// <summary>
        /// The fields are set directly, so construction raises no change notification for the
        /// limits.
        /// </summary>
        public FrequencyResponseCurveData(ProbePoint[] points, int? min, int? max)
            : base(points)
        {
            m_minFrequency = min;
            m_maxFrequency = max;
        }

        #endregion

        #region [PROPERTIES]

        #region [IHitFrequencyResponseCurveData]

        public int? MinFrequency 
        {
            get { return m_minFrequency; }
            set { SetProperty(value, ref m_minFrequency, nameof(MinFrequency)); }
        }

        public int? MaxFrequency 
        {
            get { return m_maxFrequency; }
            set { SetProperty(value, ref m_maxFrequency, nameof(MaxFrequency)); }
        }

        /// <summary>
        /// Inclusive count between the limits, so min 100 and max 8000 give 7901. If either limit
        /// is missing the result is 0, not null. Range raises no notification of its own when a
        /// limit changes.
        /// </summary>
        public int? Range => m_maxFrequency.HasValue && m_minFrequency.HasValue ? m_maxFrequency.Value - m_minFrequency.Value + 1 : 0;

        #endregion

        #endregion

        #region [Clone]

        /// <summary>
        /// Adds nothing to the base copy; the limits come over only as far as the base clone copies
        /// them.
        /// </summary>
        public override object Clone()
        {
            var copy = (FrequencyResponseCurveData)base.Clone();
            return copy;
        }

        #endregion
    }
}

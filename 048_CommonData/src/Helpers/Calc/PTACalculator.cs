using System.Collections.Generic;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Helpers.Calc
{
    /// <summary>
    /// Pure tone average of an audiogram over the given frequencies (the PTA frequencies of the
    /// settings, read on every calculation).
    /// </summary>
    public class PTACalculator : PropertyChangeHelper
    {
        private readonly IEnumerable<int> m_frequencies;
        private AudiometryCurveData m_curveData;

        public PTACalculator(IEnumerable<int> frequencies, AudiometryCurveData curveData)
        {
            m_frequencies = frequencies;
            m_curveData = curveData;
        }

        public AudiometryCurveData CurveData
        {
            get => m_curveData;
            set
            {
                if (SetProperty(value, ref m_curveData))
                    OnPropertyChanged(nameof(PTAValue));
            }
        }

        /// <summary>
        /// The mean threshold at the frequencies; null without a curve or frequencies, or when one
        /// of them has no valid threshold on the curve.
        /// </summary>
        public double? PTAValue
        {
            get
            {
                var frequencies = m_frequencies?.ToList();
                if (m_curveData == null || frequencies == null || frequencies.Count == 0)
                    return null;
                double sum = 0;
                foreach (var frequency in frequencies)
                {
                    var point = m_curveData.FirstOrDefault(p => p.Frequency == frequency && p.Status.IsLikeValid());
                    if (point == null)
                        return null;
                    sum += point.Level;
                }
                return sum / frequencies.Count;
            }
        }
    }
}

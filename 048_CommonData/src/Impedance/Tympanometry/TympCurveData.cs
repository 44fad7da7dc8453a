/*
 * Holds one tympanometry curve: TympDataPoint samples of pressure against impedance, plus probe
 * frequency, sweep speed, result type, derived values and a comment. Volume, Compliance,
 * EarPressure and Gradient start at 0.0 rather than null, while SweepSpeed starts null.
 * CalculateCompliance derives Compliance and EarPressure from the stored samples, so it must run
 * after the points are added and again whenever they change. TympDataSet.CreateCurve builds curves
 * on the set's Dispatcher.
 */
using System.Linq;
using System.Windows.Threading;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Impedance.Tympanometry
{
    [JsonObject]
    public class TympCurveData : AsyncObservableDataCollection<TympDataPoint>, ICurveData, ICurveDataComment
    {
        private int m_probeFrequency;
        private double? m_sweepSpeed;
        private double? m_volume = 0.0;
        private double? m_compliance = 0.0;
        private double? m_earPressure = 0.0;
        private double? m_gradient = 0.0;
        private TympResultType m_tympResultType;
        private string m_comment;

        public TympCurveData() { }

        public TympCurveData(Dispatcher dispatcher) : base(dispatcher) { }

        public double? Volume
        {
            get { return m_volume; }
            set { SetProperty(value, ref m_volume); }
        }

        public double? Compliance
        {
            get { return m_compliance; }
            set { SetProperty(value, ref m_compliance); }
        }

        public double? EarPressure
        {
            get { return m_earPressure; }
            set { SetProperty(value, ref m_earPressure); }
        }

        public double? Gradient
        {
            get { return m_gradient; }
            set { SetProperty(value, ref m_gradient); }
        }

        /// <summary>
        /// Takes the sample with the largest Impedance as the peak and copies its impedance to
        /// Compliance and its pressure to EarPressure. The comparison is strict, so ties go to the
        /// later sample: impedances 0.4, 0.9, 0.9 at pressures -50, 10, 20 give EarPressure 20. The
        /// Count check is needed because Aggregate throws on an empty sequence; an empty curve
        /// resets both values to 0.0 and returns false.
        /// </summary>
        public bool CalculateCompliance()
        {
            if (Count > 0)
            {
                var maximizedDataPoint = this.Aggregate((p1, p2) => p1.Impedance > p2.Impedance ? p1 : p2);
                Compliance = maximizedDataPoint.Impedance;
                EarPressure = maximizedDataPoint.Pressure;
                return true;
            }
            else
            {
                Compliance = 0.0;
                EarPressure = 0.0;
                return false;
            }
        }

        public int ProbeFrequency
        {
            // A stored 0, which is also the default, reads back as 226, so storing 0 never reads
            // back as 0.
            get { return m_probeFrequency != 0 ? m_probeFrequency : 226; }
            set { SetProperty(value, ref m_probeFrequency); }
        }

        public double? SweepSpeed
        {
            get { return m_sweepSpeed; }
            set { SetProperty(value, ref m_sweepSpeed); }
        }

        public TympResultType TympResultType
        {
            get { return m_tympResultType; }
            set { SetProperty(value, ref m_tympResultType); }
        }

        public string Comment
        {
            get { return m_comment; }
            set { SetProperty(value, ref m_comment); }
        }
    }
}

using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Generic data structure for a single point of a fitting curve ( target, calculated target, fittingpoint).
    /// Allows to specify frequency, gain and optionally minimum and maximum gain that might be of  relevance for 
    /// prediction curves, for which minimum and maximum can be calculated instead of a value with a single curve only.
    /// </summary>
    public class FittingPoint : IProbePoint, IFrequencyPoint
    {
        /// <summary>
        /// A generic class for a fittingpoint value. All fitting curve points can be anstracted with such points with frequency and gain values.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="gain"></param>
        public FittingPoint(int frequency, double gain)
        {
            Frequency = frequency;
            Gain = gain;
        }

        /// <summary>
        /// Min and Max stay null, because GainPoint carries only frequency and gain.
        /// </summary>
        public FittingPoint(GainPoint gainPoint)
            : this(gainPoint.Frequency, gainPoint.Gain)
        {
        }

        /// <summary>Frequency of the control point [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Gain value of the control point [dB]</summary>
        public double Gain { get; set; }

        /// <summary>optionally define a minmal Gain at this point (relevant for predicted curves with corridors)</summary>
        public double? Min { get; set; }

        /// <summary>optionally define a amximal Gain at this point (relevant for predicted curves with corridors)</summary>
        public double? Max { get; set; }

        /// <summary>
        /// Min and Max are dropped by this conversion, so a round trip through GainPoint loses the
        /// corridor.
        /// </summary>
        public static explicit operator GainPoint(FittingPoint p)
        {
            return new GainPoint(p.Frequency, p.Gain);
        }

        public static explicit operator FittingPoint(GainPoint p)
        {
            return new FittingPoint(p);
        }

        public override string ToString()
        {
            // Frequency is printed as an integer and gain with one decimal, for example 1000:12.3.
            return string.Format("{0}:{1:F1}", Frequency, Gain);
        }
    }


    /// <summary>Helper struct to contain the target curve and parameters used for the calculation</summary>
    public class TargetData
    {
        /// <summary>Fitting curve for the target</summary>
        public IList<FittingPoint> Target;
        /// <summary>Parameters that were used to calculate the curve </summary>
        public object Params;
    }
}

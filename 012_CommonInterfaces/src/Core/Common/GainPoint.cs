namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A gain at a frequency, for targets and calibration curves.
    /// </summary>
    public struct GainPoint : IProbePoint
    {
        public GainPoint(int frequency, double gain)
        {
            Frequency = frequency;
            Gain = gain;
        }

        /// <summary>The gain of <paramref name="point"/> at another frequency.</summary>
        public GainPoint(int frequency, ref GainPoint point)
            : this(frequency, point.Gain)
        {
        }

        /// <summary>The gain (output minus input) of a measured point.</summary>
        public GainPoint(ref ProbePoint point)
            : this(point.Frequency, point.Gain)
        {
        }

        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Gain [dB]</summary>
        public double Gain { get; set; }
    }
}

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

        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Gain [dB]</summary>
        public double Gain { get; set; }
    }
}

namespace Common.Interfaces.Core.Common
{
    /// <summary>A point of an equalization curve.</summary>
    public class EqPoint
    {
        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Gain [dB]</summary>
        public double Gain { get; set; }

        /// <summary>Bandwidth [octaves] of the band around the frequency; null when not given.</summary>
        public double? Bandwidth { get; set; }
    }

    /// <summary>A biquad filter section of an equalization.</summary>
    public class BiquadPoint
    {
    }

    /// <summary>Compressor settings of an equalization or a signal channel.</summary>
    public class CompressorData
    {
        /// <summary>Threshold [dB]</summary>
        public double Threshold { get; set; }

        public double Ratio { get; set; }

        /// <summary>Attack time [ms]</summary>
        public double AttackTime { get; set; }

        /// <summary>Release time [ms]</summary>
        public double ReleaseTime { get; set; }
    }
}

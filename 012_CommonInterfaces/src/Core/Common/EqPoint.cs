namespace Common.Interfaces.Core.Common
{
    /// <summary>A point of an equalization curve.</summary>
    public class EqPoint
    {
        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Gain [dB]</summary>
        public double Gain { get; set; }
    }

    /// <summary>A biquad filter section of an equalization.</summary>
    public class BiquadPoint
    {
    }

    /// <summary>Compressor settings of an equalization or a signal channel.</summary>
    public class CompressorData
    {
    }
}

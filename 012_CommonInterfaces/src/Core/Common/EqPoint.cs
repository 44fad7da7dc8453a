using System;

namespace Common.Interfaces.Core.Common
{
    /// <summary>A point of an equalization curve: a filter at a frequency with its gain and its width,
    /// given as Q or as bandwidth (a high-order filter keeps its order in Q).</summary>
    public class EqPoint : Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper
    {
        public EqPoint()
        {
        }

        /// <summary>A copy of the point; an empty point without one.</summary>
        public EqPoint(EqPoint p)
        {
            if (p == null)
                return;
            Frequency = p.Frequency;
            Gain = p.Gain;
            Bandwidth = p.Bandwidth;
            Filter = p.Filter;
            Q = p.Q;
        }

        private int m_frequency;
        private double m_gain;

        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get => m_frequency; set => SetProperty(value, ref m_frequency); }

        /// <summary>Gain [dB]</summary>
        public double Gain { get => m_gain; set => SetProperty(value, ref m_gain); }

        /// <summary>Bandwidth [octaves] of the band around the frequency; null when not given.</summary>
        public double? Bandwidth { get; set; }

        /// <summary>Shape of the filter.</summary>
        public RemHit.FilterType Filter { get; set; }

        /// <summary>Quality factor (the order of a high-order filter); null when not given.</summary>
        public double? Q { get; set; }

        /// <summary>Bandwidth [octaves] of a band-pass of quality factor q.</summary>
        public static double CalcBandwidth(double q) =>
            2 / Math.Log(2) * Asinh(1 / (2 * q));

        /// <summary>Quality factor of a band-pass of the bandwidth [octaves].</summary>
        public static double CalcQ(double bandwidth) =>
            Math.Sqrt(Math.Pow(2, bandwidth)) / (Math.Pow(2, bandwidth) - 1);

        private static double Asinh(double x) => Math.Log(x + Math.Sqrt(x * x + 1));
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

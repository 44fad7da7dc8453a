namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A range of levels at a frequency, e.g. between two percentiles.
    /// </summary>
    public struct RangePoint
    {
        public RangePoint(int frequency, double low, double high)
        {
            Frequency = frequency;
            Low = low;
            High = high;
        }

        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Lower level [dB]</summary>
        public double Low { get; set; }

        /// <summary>Upper level [dB]</summary>
        public double High { get; set; }
    }
}

using System;

namespace Common.Interfaces.Enums
{
    /// <summary>extension class for usage of distince information of a specific <see cref="TinnitusType"/></summary>
    public static class TinnitusTypeExtesnions
    {
        /// <summary>return center frequency und lowpass cutoff frequency for a given <see cref="TinnitusType"/></summary>
        /// <returns>Tuple with Centerfreqency(Hz) and Lowpass(Hz)</returns>
        public static (double, double) Filter(this TinnitusType type)
        {
            // The second value is the lowpass figure as stored, a fraction rather than Hz; Ringing
            // uses 0.
            switch (type)
            {
                case TinnitusType.Ringing:
                    return (6000, 0);
                case TinnitusType.Whistling:
                    return (4000, 0.1);
                case TinnitusType.Hissing:
                    return (2000, 0.3);
                case TinnitusType.Roaring:
                    return (1000, 1);
                case TinnitusType.Humming:
                    return (220, 0.15);
            }
            // Unlisted types fall back to 1000 Hz with 0.25.
            return (1000, 0.25);
        }
    }
}

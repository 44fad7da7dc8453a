using System;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Flags describe transducer capabilities; several can be set together.
    /// </summary>
    [Flags]
    public enum TransducerFlags
    {
        None = 0,

        /// <summary>
        /// Indicates that the transducer is mono, Left only or Right only
        /// </summary>
        Mono = 1 << 0,

        /// <summary>
        /// Indicates that the transducer supports High Frequencies
        /// 12.5 KHz ... 20 KHz
        /// </summary>
        HighFrequency = 1 << 1,

        /// <summary>
        /// Indicates that the transducer has an EQ curve
        /// </summary>
        SupportEq = 1 << 2,

        /// <summary>
        /// Indicates that the transducer supports the power save feature.
        /// </summary>
        Powered = 1 << 3,

        NoCalibration = 1 << 4,

        HasLed = 1 << 5,

        /// <summary>
        /// The upper bits, 28 to 30, are kept apart from the capability bits in the low range.
        /// </summary>
        Virtual = 1 << 28,

        Hidden = 1 << 29,

        Base = 1 << 30
    }
}

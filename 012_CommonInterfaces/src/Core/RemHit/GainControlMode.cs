using System;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Flags enum, so modes can be combined and tested with bit masks.
    /// </summary>
    [Flags]
    public enum GainControlMode
    {
        /// <summary>
        /// No bit set means no mode chosen.
        /// </summary>
        Undefined = 0x00,

        FixedLow  = 0x01,
        FixedHigh = 0x02,
        /// <summary>
        /// Fixed = 0x01 | 0x02 = 0x03. A test for Fixed matches either fixed bit.
        /// </summary>
        Fixed     = FixedLow | FixedHigh,

        AutoDecrease = 0x10,
        AutoIncrease = 0x20,
        /// <summary>
        /// Auto = 0x10 | 0x20 = 0x30, so automatic decrease and increase can be enabled separately.
        /// </summary>
        Auto         = AutoDecrease | AutoIncrease,
        /// <summary>
        /// A bit well above the mode bits, so it can be OR-ed onto either Auto variant without
        /// clashing.
        /// </summary>
        AllowAutoIncreaseHighGain = 0x1000,
        /// <summary>
        /// Lets the automatic decrease also step down to a lower positive gain.
        /// </summary>
        AllowAutoDecreaseHighGain = 0x2000,
        RmsStreaming = 0x4000,
    }

    /// <summary>
    /// Normal is fixed at 1, which makes Low 2 and High 3. Undefined stays 0.
    /// </summary>
    public enum GainHintType
    {
        Undefined,
        Normal = 1,
        Low,
        High
    }
}

using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using System;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Enums HitOutputType is parented to the OutputType which is used by the Aud module. Through this
    /// a translationMap is established in the HI-FIT firmware such that the HI-FIT (if asked to perform a 
    /// given test on Receiver or FreeField) performs the test on the received Hitoutput.
    ///     (e.g. if a test on OutputType.TLC is requested it will super-impose 0.3 dB to the
    ///     requested value - since the TeleCoil's sensitivity is -0.3 dB at 1 kHz/5 Oe).
    /// </summary>
    [ParentEnum(typeof(OutputType))]
    [Flags]
    public enum HitOutputType
    {
        /// <summary>
        /// The values match the parent OutputType flag bits, so they must not be renumbered.
        /// </summary>
        Undefined,
        /// <summary>
        /// FF is 8, the same bit as OutputType free field.
        /// </summary>
        FF = 8, // was OutputType.FreeField
        /// <summary>
        /// TeleLoop is 128 and is used with the audiometer cable.
        /// </summary>
        TeleLoop = 128, // w/audiometer cable
    }
}

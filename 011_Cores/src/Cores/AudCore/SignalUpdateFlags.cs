/*
 * Names which signal properties changed, as bits that callers combine with bitwise OR into one
 * uint value. None means nothing changed.
 */
#region Namespaces

using System;

#endregion

namespace Cores.AudCore
{
    [Flags]
    #region Enumerations

    public enum SignalUpdateFlags : uint
    {
        None = 0,

        Level = 1,

        IsSignalPresented = 2,

        InputGain = 4,

        SignalType = 8,

        InputType = 0x10,

        InputChannel = 0x20,

        OutputChannel = 0x40,

        Frequency = 0x80,

        PulseType = 0x100,

        Monitor = 0x200,

        Equalization = 0x400,

        Weighting = 0x800,

        SignalSuspended = 0x1000,

        PulseTiming = 0x2000,

        MinMaxLevels = 0x4000,

        /// <summary>
        /// Sets every bit, so it also covers any flag values not named here.
        /// </summary>
        All = uint.MaxValue
    }

    #endregion // SignalUpdateFlags
}

/*
 * Bit flags for custom signal kinds; Main | Speech gives 9.
 */
using System;

namespace Common.Interfaces.Enums
{
    [Flags]
    public enum CustomSignalType
    {
        None = 0,
        Main = 1 << 0,
        ToneMasking = 1 << 1,
        SpeechMasking = 1 << 2,
        Speech = 1 << 3
    }
}

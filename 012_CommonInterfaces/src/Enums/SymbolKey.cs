/*
 * Packs a symbol description into one uint bit set. Ear side uses bits 0-1, type bits 4-8 (mask
 * 0xFF0), transducer bits 12-14, status bits 16-20, and markers bit 24 upward. Each Mask member
 * isolates one group: key & TransducerMask leaves only the transducer bits.
 */
using System;

namespace Common.Interfaces.Enums
{
    [Flags]
    public enum SymbolKey : uint
    {
        Undefined = 0,

        Left = 1 << 0,
        Right = 1 << 1,
        Both = Left | Right,

        Threshold = 1 << 4,
        UCL = 1 << 5,
        MCL = 1 << 6,
        SDT = 1 << 7,
        Tinnitus = 1 << 8,
        TypeMask = 0xFF0,

        TransducerAC = 1 << 12,
        TransducerBC = 1 << 13,
        TransducerFF = 1 << 14,
        TransducerMask = TransducerAC | TransducerBC | TransducerFF,

        StatusHeard = 1 << 16,
        StatusNotHeard = 1 << 17,
        StatusDidNotTest = 1 << 18,
        StatusCouldNotTest = 1 << 19,
        StatusBetterThan = 1 << 20,
        NotHeardStatusMask = StatusNotHeard | StatusDidNotTest | StatusCouldNotTest,

        StatusMask = StatusHeard | NotHeardStatusMask | StatusBetterThan,

        IsMasked = 1 << 24,
        IsAided = 1 << 25,
        HaveAltMasking = 1 << 26,
        IsOverlap = 1 << 30,
        /// <summary>
        /// 1u keeps the shift into bit 31 unsigned, which matches the uint base type.
        /// </summary>
        IsOverlay = 1u << 31,
    }
}

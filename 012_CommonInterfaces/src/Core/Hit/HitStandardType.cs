/*
 * ANSI, IEC and BIS, numbered 1 to 3 after Undefined, linked to AudStandardType.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    [ParentEnum(typeof(AudStandardType))]
    public enum HitStandardType
    {
        Undefined = 0,
        ANSI,
        IEC,
        BIS
    }
}

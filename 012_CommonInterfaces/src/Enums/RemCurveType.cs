/*
 * Curve kinds with explicit values 0 to 12; its EnumName attribute is CurveType, as on
 * HitCurveType and LsmCurveType.
 */
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    [EnumName("CurveType")]
    public enum RemCurveType
    {
        Undefined = 0,
        Output = 1,
        Input = 2,
        Gain = 3,
        Spl = 4,
        EqSpl = 5,
        GainDiff = 6,
        SplHl = 7,
        Rem = 8,
        HL = 9,
        RECD = 10,
        Sound3D = 11,
        UnitBased = 12,
    }
}

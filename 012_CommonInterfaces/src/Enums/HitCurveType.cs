using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Shown under the name CurveType by the enum converter.
    /// </summary>
    [EnumName("CurveType")]
    public enum HitCurveType
    {
        Undefined = 0,
        Output = 1,
        Input = 2,
        Gain = 3,
        Spl = 4,
        EqSpl = 5,
        Io = 6,
        Current = 7,
        /// <summary>Coupler output of the fitting test, against the coupler SPL targets.</summary>
        Normal = 8,
        /// <summary>Coupler output against the MPO targets.</summary>
        Mpo = 9,
        /// <summary>Coupler output of the MPO test.</summary>
        MpoNormal = 10,
        /// <summary>Live probe against reference (gain) of the tone-sweep calibration.</summary>
        RealtimeReferenceProbe = 11,
        /// <summary>Output measured in the HA-1 coupler.</summary>
        HA1Coupler = 12,
        /// <summary>Output measured in the HA-2 coupler.</summary>
        HA2Coupler = 13,
        /// <summary>Output in the ear canal.</summary>
        EarCanal = 14
    }
}

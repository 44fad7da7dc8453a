/*
 * Sorts live speech map curve types into peak curves and long-term average spectrum curves, and
 * maps each group to the target it is compared with; any other type maps to FittingCurveType.None.
 */
using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{
    public static class LsmCurveTypeExtensions
    {
        public static bool IsPeaks(this LsmCurveType type) => type == LsmCurveType.Peaks || type == LsmCurveType.FallingPeaks;

        public static bool IsLtas(this LsmCurveType type) => type == LsmCurveType.Ltas || type == LsmCurveType.Spectrum;

        /// <summary>The target the live speech curves of this type are compared with.</summary>
        public static FittingCurveType ToFittingCurveType(this LsmCurveType type) =>
            type.IsPeaks() ? FittingCurveType.PeakSpl : type.IsLtas() ? FittingCurveType.LtasSpl : FittingCurveType.None;
    }
}

/*
 * Translates a HitCurveType into the probe point kind and the fitting curve type used for it, and
 * tells whether the curve holds gain values. The three methods are separate switches, so a new
 * HitCurveType value needs a case in each; unlisted values fall back to Input and None.
 */
using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Helper methods for conversion of HitCurveType to other fitting werts
    /// </summary>
    public static class HitCurveTypeExtensions
    {
        public static bool IsGain(this HitCurveType type)
        {
            // Gain and EqSpl are the gain curves; the same two values map to ProbePoint.Type.Gain
            // and FittingCurveType.CouplerGain below.
            return type == HitCurveType.Gain || type == HitCurveType.EqSpl;
        }

        public static ProbePoint.Type ProbePointType(this HitCurveType type)
        {
            switch (type)
            {
                case HitCurveType.Output:
                case HitCurveType.Spl:
                    return Core.Common.ProbePoint.Type.Output;
                case HitCurveType.Input:
                    return Core.Common.ProbePoint.Type.Input;
                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return Core.Common.ProbePoint.Type.Gain;
                // Io, Current, normal, MPO, coupler and ear canal curves are all read as output
                // levels, like Output and Spl above.
                case HitCurveType.Io:
                case HitCurveType.Current:
                case HitCurveType.Normal:
                case HitCurveType.Mpo:
                case HitCurveType.MpoNormal:
                case HitCurveType.HA1Coupler:
                case HitCurveType.HA2Coupler:
                case HitCurveType.EarCanal:
                    return Core.Common.ProbePoint.Type.Output;
                // RealtimeReferenceProbe is read as gain, although IsGain returns false for it.
                case HitCurveType.RealtimeReferenceProbe:
                    return Core.Common.ProbePoint.Type.Gain;
            }
            // Input and any value without a case end here.
            return Core.Common.ProbePoint.Type.Input;
        }

        public static FittingCurveType FittingCurveType(this HitCurveType type)
        {
            // Spl and the couplers have a coupler curve, the ear canal its REAR; all others give None.
            switch (type)
            {
                case HitCurveType.Spl:
                case HitCurveType.Normal:
                case HitCurveType.HA1Coupler:
                case HitCurveType.HA2Coupler:
                    return Targets.FittingCurveType.CouplerSpl;
                case HitCurveType.EarCanal:
                    return Targets.FittingCurveType.REARSpl;
                case HitCurveType.Mpo:
                case HitCurveType.MpoNormal:
                    return Targets.FittingCurveType.MPO;
                case HitCurveType.Gain:
                case HitCurveType.EqSpl:
                    return Targets.FittingCurveType.CouplerGain;
            }
            return Targets.FittingCurveType.None;
        }
    }
}

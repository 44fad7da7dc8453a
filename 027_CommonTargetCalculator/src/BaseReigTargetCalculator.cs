/*
 * Base for calculators that offer only the REIG curve type: the constructor registers REIG as the
 * single supported curve, and CalculateTarget wraps the subclass result from CalculateTargetREIG
 * in TargetData.
 */
using System.Collections.Generic;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator
{
    internal abstract class BaseReigTargetCalculator : BaseTargetCalculator
    {
        public BaseReigTargetCalculator()
            : base(new List<FittingCurveType>
                {
                    FittingCurveType.REIG
                })
        {
        }

        public override TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            // Input level is not used here
            switch (fittingCurveType)
            {
                case FittingCurveType.REIG:
                    return new TargetData { Target = CalculateTargetREIG(earside) };
            }
            return null;
        }

        protected abstract IList<FittingPoint> CalculateTargetREIG(Earside earside);
    }
}

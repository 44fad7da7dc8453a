/*
 * Target calculator whose curves come entirely from an assignable Calculate delegate; it carries
 * its own Name and a plain Settings property that skips the base change tracking.
 */
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using System.Collections.Generic;

namespace Common.TargetCalculator
{
    public class CustomTargetCalculator : BaseTargetCalculator, ICustomTargetCalculator
    {
        public CustomTargetCalculator(IList<FittingCurveType> supportedCurveTypes)
            : base(supportedCurveTypes)
        {
        }

        public override FittingPrescriptionType FittingType => FittingPrescriptionType.CustomStatic;

        /// <summary>
        /// Hides the base Name instead of overriding it, so through a base reference Name still
        /// gives FittingType.Convert().
        /// </summary>
        public string Name { get; set; }

        public ICustomTargetCalculator.CalculateDelegate Calculate { get; set; }

        public override TargetData CalculateTarget(Interfaces.Enums.Earside earside, FittingCurveType fittingCurveType, int inputLevel)
        {
            // Listed real-ear curve types go to the delegate, with a null Target if none is set;
            // any other type returns null.
            switch (fittingCurveType)
            {
                case FittingCurveType.RECT:
                case FittingCurveType.REST:
                case FittingCurveType.PredictedRecd:
                case FittingCurveType.RESD:
                case FittingCurveType.REIG:
                case FittingCurveType.REIX:
                case FittingCurveType.REIR:
                case FittingCurveType.REFF:
                    return new TargetData { Target = Calculate?.Invoke(this, earside, fittingCurveType, inputLevel) };
                case FittingCurveType.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Plain auto-property: setting it attaches no handlers and triggers no update, and the
        /// base FittingSettings getter keeps returning null.
        /// </summary>
        public override ISettings Settings { get; set; }

        protected override void UpdateHearingAidSetting()
        {
        }
    }
}

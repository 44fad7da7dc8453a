using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Hit.AttackRelease;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>
    /// A curve of the HIT attack/release test at one frequency: output level [dB SPL] over time
    /// [ms] of the attack or the release, in the measurement's colour or its ear's.
    /// </summary>
    public class AttackReleaseCurveViewModel : BaseHitCurveViewModel
    {
        public AttackReleaseCurveViewModel(AttackReleaseCurveData curveData, Earside earside, ArCurveType arCurveType)
            : base(curveData, earside, InterpolationMethod.Linear, 0)
        {
            AttackReleaseCurveData = curveData;
            ArCurveType = arCurveType;
            Color = EarColor;
        }

        public AttackReleaseCurveData AttackReleaseCurveData { get; }

        public ArCurveType ArCurveType { get; }

        public IList<Point> AttackPoints => ToPoints(AttackReleaseCurveData?.AttackPoints);

        public IList<Point> ReleasePoints => ToPoints(AttackReleaseCurveData?.ReleasePoints);

        private IList<Point> Points => ArCurveType == ArCurveType.Attack ? AttackPoints : ReleasePoints;

        public override double[] X => Points?.Select(p => p.X).ToArray();

        public override double[] Y => Points?.Select(p => p.Y).ToArray();

        private static IList<Point> ToPoints(IList<AttackReleasePoint> points) =>
            points?.Select(p => new Point(p.Time, p.Output)).ToList();
    }
}

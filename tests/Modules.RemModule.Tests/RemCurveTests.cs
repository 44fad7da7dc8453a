/*
 * Tests the REM curve view models: insertion gain from aided and unaided curves, smoothing of a
 * gain curve, RECD from ear and coupler responses, and the lazy recalculation of a target curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Rem.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Rem;
using Moq;
using Xunit;

namespace Modules.RemModule.Tests
{
    public class RemCurveTests
    {
        /// <summary>
        /// Renders "x:y" pairs with y to one decimal, in point order.
        /// </summary>
        private static string Values(IEnumerable<System.Windows.Point> points) => string.Join(" ", points.Select(p => $"{p.X}:{p.Y:0.#}"));

        [Fact]
        public void ReigCurveIsTheAidedGainLessTheUnaidedGain_FollowingNewPoints()
        {
            // The unaided gains are 5 and 15 dB (output less the 65 dB input). The aided gains are
            // 20, 25 and 30 dB.
            var reur = new RemCurveData { Points = new[] { new ProbePoint(500, 65, 70), new ProbePoint(2000, 65, 80) } };
            var aided = new RemCurveData { Points = new[] { new ProbePoint(500, 65, 85), new ProbePoint(1000, 65, 90), new ProbePoint(2000, 65, 95) } };
            var reig = new ReXrCurveViewModel(aided, RemCurveType.Gain, Earside.Left, "REIG", reur: reur);

            // 1000 Hz lies between the unaided points (5 and 15 dB gain), so 25 - 10.
            Assert.Equal("500:15 1000:15 2000:15", Values(reig.Points));

            // The view model follows SetPoints. At 500 Hz the aided gain is now 75 - 65 = 10, less
            // the unaided 5, which gives 5.
            aided.SetPoints(new[] { new ProbePoint(500, 65, 75), new ProbePoint(4000, 65, 90) });
            // 4000 Hz lies above the unaided curve, so it has no insertion gain.
            Assert.Equal("500:5", Values(reig.Points));

            reig.CurveType = RemCurveType.Output;
            // The Output type shows the aided outputs as they are, with no unaided subtraction and
            // with the 4000 Hz point kept.
            Assert.Equal("500:75 4000:90", Values(reig.Points));
        }

        // The settings' smoothing is the width of the window a point is averaged over (fewer points
        // at the ends): by default 5, so a third-octave REUG keeps most of its 15 dB peak.
        [Fact]
        public void DefaultSmoothingAveragesEachPointOverFivePoints_KeepingMostOfAReugPeak()
        {
            var frequencies = new[] { 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };
            var reug = new[] { 0.5, 0.6, 0.8, 1.1, 1.5, 2, 2.6, 3.3, 5.5, 9.5, 14.5, 15, 11.5, 6, 3, 1 };
            var data = new RemCurveData { Points = reug.Select((gain, i) => new ProbePoint(frequencies[i], 65, 65 + gain)).ToArray() };
            var curve = new ReXrCurveViewModel(data, RemCurveType.Gain, Earside.Right, "REUG", InterpolationMethod.Linear, new GeneralRemSettings().SmoothIndex);

            // Point 11 is the 15 dB peak at 3150 Hz. It is averaged with two neighbours each side:
            // 56.5 / 5 = 11.3 dB.
            Assert.Equal((9.5 + 14.5 + 15 + 11.5 + 6) / 5, curve.Points[11].Y, 6);
            // The first point has no left neighbours, so only three points are averaged: 1.9 / 3,
            // about 0.63 dB.
            Assert.Equal((0.5 + 0.6 + 0.8) / 3, curve.Points[0].Y, 6);
        }

        [Fact]
        public void RecdIsTheEarResponseLessTheCouplerResponse()
        {
            var data = new RecdCurveData
            {
                CouplerPoints = new[] { new ProbePoint(500, 70, 80), new ProbePoint(1000, 70, 82) },
                EarPoints = new[] { new ProbePoint(500, 70, 86), new ProbePoint(1000, 70, 91) }
            };
            // RECD is 86 - 80 = 6 at 500 Hz and 91 - 82 = 9 at 1000 Hz. The Coupler type gives the
            // coupler outputs.
            Assert.Equal("500:6 1000:9", Values(new RecdCurveViewModel(data, RecdCurveType.Recd, Earside.Left).Points));
            Assert.Equal("500:80 1000:82", Values(new RecdCurveViewModel(data, RecdCurveType.Coupler, Earside.Left).Points));
            // Saved on data with no points gives null.
            Assert.Null(new RecdCurveViewModel(new RecdCurveData(), RecdCurveType.Saved, Earside.Left).Points);
        }

        [Fact]
        public void DelayedTargetAsksTheCalculatorWhenRead_AgainAfterItsTargetsChange()
        {
            var calculator = new Mock<ITargetCalculator>();
            int calls = 0;
            calculator.Setup(c => c.CalculateTarget(Earside.Right, FittingCurveType.REIG, It.IsAny<int>()))
                .Returns((Earside e, FittingCurveType t, int level) =>
                {
                    calls++;
                    // The mock's target at 1000 Hz is 80 less the input level, and each call is
                    // counted.
                    return new TargetData { Target = new List<FittingPoint> { new FittingPoint(1000, 80 - level) } };
                });
            var target = new DelayedTargetCurveViewModel(FittingCurveType.REIG, calculator.Object, 50, Earside.Right);
            // Construction alone asks for nothing.
            Assert.Equal(0, calls);

            // The first read calculates at level 50: 80 - 50 = 30.
            Assert.Equal(new[] { 30.0 }, target.Levels);
            Assert.True(target.IsCalculated);
            Assert.Equal(1, calls);

            target.InputLevel = 65;
            calculator.Raise(c => c.TargetsUpdated += null, (IList<FittingCurveType>)new List<FittingCurveType> { FittingCurveType.MPO });
            // After the input level changed, an update naming only MPO does not trigger a
            // calculation.
            Assert.Equal(1, calls);
            // MakePoints asks again at the new level: 80 - 65 = 15.
            Assert.Equal(15, target.MakePoints().Single().Gain);
            Assert.Equal(2, calls);

            calculator.Raise(c => c.TargetsUpdated += null, (IList<FittingCurveType>)new List<FittingCurveType> { FittingCurveType.REIG });
            target.Dispose();
            Assert.NotNull(target.Target);
            // After an update naming REIG and then Dispose, reading Target still gives a target,
            // with a third calculation counted.
            Assert.Equal(3, calls);
        }
    }
}

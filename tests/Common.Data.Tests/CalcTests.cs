using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Xunit;

namespace Common.Data.Tests
{
    public class CalcTests
    {
        [Fact]
        public void TrimKeepsThePointsOfTheFrequencyRangeBothEndsIncluded()
        {
            var points = new[] { 125, 250, 500, 1000, 6000, 8000 }.Select(f => new ProbePoint(f, 0, f / 100.0)).ToArray();

            Assert.Equal(new[] { 250, 500, 1000, 6000 }, Calc.Trim(points, 250, 6000).Select(p => p.Frequency));
            Assert.Empty(Calc.Trim(points, 1500, 2000));
        }

        [Fact]
        public void AWeightingFollowsTheStandardCurveAndIsRebuiltForANewType()
        {
            var points = new[] { new ProbePoint(100, 60, 70), new ProbePoint(1000, 60, 70), new ProbePoint(10000, 60, 70) };
            var weighting = new DBWeighting(WeightingType.A);

            weighting.Process(points);

            Assert.Equal(60 - 19.1, points[0].Input, 1);
            Assert.Equal(70 - 19.1, points[0].Output, 1);
            Assert.Equal(60.0, points[1].Input, 1);
            Assert.Equal(60 - 2.5, points[2].Input, 1);

            weighting.Type = WeightingType.Z;
            weighting.Process(points);
            Assert.Equal(60 - 19.1, points[0].Input, 1);
        }

        [Fact]
        public void HearingLevelIsTurnedIntoSoundPressureLevelBetweenTableFrequencies()
        {
            Assert.Equal(29.5, HL2SPLCalculator.HL2SPL(1000, 20), 3);
            // 1118 Hz lies half way between 1000 and 1250 Hz on a log scale: 9.5 and 9.2 dB give 9.35.
            Assert.Equal(19.35, HL2SPLCalculator.HL2SPL(1000 * System.Math.Sqrt(1.25), 10), 3);
        }
    }
}

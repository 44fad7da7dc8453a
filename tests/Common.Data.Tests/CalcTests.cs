/*
 * Unit tests of the calculation helpers: trimming probe points to a frequency range, dB weighting
 * applied in place, converting hearing level to sound pressure level, and the speech
 * intelligibility index for a flat normal audiogram at two speech levels. Each test builds
 * ProbePoint arrays whose constructor takes frequency, input and output. The results are checked
 * to a fixed number of decimals.
 */
using System.Linq;
using Common.Data.Aud.Audiometry;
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
            // A range that falls between two points gives an empty result, not the nearest points.
            Assert.Empty(Calc.Trim(points, 1500, 2000));
        }

        [Fact]
        public void AWeightingFollowsTheStandardCurveAndIsRebuiltForANewType()
        {
            var points = new[] { new ProbePoint(100, 60, 70), new ProbePoint(1000, 60, 70), new ProbePoint(10000, 60, 70) };
            var weighting = new DBWeighting(WeightingType.A);

            // Process changes the points it is given. At 100 Hz both input and output drop by 19.1
            // dB, at 1 kHz they stay put, and at 10 kHz they drop by 2.5 dB.
            weighting.Process(points);

            Assert.Equal(60 - 19.1, points[0].Input, 1);
            Assert.Equal(70 - 19.1, points[0].Output, 1);
            Assert.Equal(60.0, points[1].Input, 1);
            Assert.Equal(60 - 2.5, points[2].Input, 1);

            // Z weighting adds no correction, so processing the already weighted points again
            // leaves 40.9 as it was.
            weighting.Type = WeightingType.Z;
            weighting.Process(points);
            Assert.Equal(60 - 19.1, points[0].Input, 1);
        }

        [Fact]
        public void HearingLevelIsTurnedIntoSoundPressureLevelBetweenTableFrequencies()
        {
            // At a table frequency the offset is added as it stands: 20 dB HL plus 9.5 gives 29.5
            // dB SPL.
            Assert.Equal(29.5, HL2SPLCalculator.HL2SPL(1000, 20), 3);
            // 1118 Hz lies half way between 1000 and 1250 Hz on a log scale: 9.5 and 9.2 dB give 9.35.
            Assert.Equal(19.35, HL2SPLCalculator.HL2SPL(1000 * System.Math.Sqrt(1.25), 10), 3);
        }

        [Fact]
        public void LoudSpeechLowersTheSiiThroughLevelDistortion()
        {
            var audiogram = new AudiometryCurveData();
            foreach (var frequency in new[] { 250, 500, 1000, 2000, 4000, 8000 }) audiogram.Add(new AudiometryDataPoint(frequency, 0));
            ProbePoint[] Speech(double level) => new[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 }
                .Select(f => new ProbePoint(f, 0, level)).ToArray();

            // Normal hearing: 45 dB in every third octave is heard in full, the sum of the band importances.
            Assert.Equal(1.0005, REMSIICalculator.CalculateSII(audiogram, Speech(45)).Value, 4);
            // At 100 dB the level distortion factor, 1 - (E - U - 10) / 160 per band, takes about a quarter off.
            Assert.Equal(0.769, REMSIICalculator.CalculateSII(audiogram, Speech(100)).Value, 3);
        }
    }
}

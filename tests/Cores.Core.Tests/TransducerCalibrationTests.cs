using System;
using Common.Interfaces.Enums;
using Cores.Core.Aud;
using Xunit;

namespace Cores.Core.Tests
{
    public class TransducerCalibrationTests
    {
        [Fact]
        public void LevelsSurviveTheBinaryFormAndFallBackToTheNearestFrequency()
        {
            var calibration = new TransducerCalibration { TransducerId = "B71", Standard = AudStandard.ANSI };
            calibration.SetLevel(Earside.Left, SignalType.Tone, 1000, 7.5);
            calibration.SetLevel(Earside.Left, SignalType.Tone, 4000, 12);
            calibration.SetSerial(Earside.Left, "S1");
            calibration.SetTime(Earside.Left, new DateTime(2026, 3, 1));

            var copy = new TransducerCalibration();
            Assert.True(copy.FromBinary(calibration.ToBinary()));

            Assert.Equal("B71", copy.TransducerId);
            Assert.Equal("S1", copy.GetSerial(Earside.Left));
            Assert.Equal(new DateTime(2026, 3, 1), copy.GetTime());
            Assert.Equal(12, copy.GetLevel(Earside.Left, SignalType.Tone, 3000));
            Assert.Null(copy.TryGetLevel(Earside.Left, SignalType.Tone, 3000));
            Assert.False(copy.IsCalibrated(Earside.Right));
            Assert.True(copy.Equals(calibration));

            copy.Trim(new[] { 1000 });
            Assert.Equal(new[] { 1000 }, copy.GetCalibratedFrequencies(Earside.Left, SignalType.Tone));
            Assert.False(copy.FromBinary(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void AWarningMarksTheSessionAndADueCalibrationExpiresAfterTheGracePeriod()
        {
            var calibration = new TransducerCalibration();
            calibration.SetTime(Earside.Left, DateTime.Now.AddMonths(-12).AddDays(-5));

            Assert.False(calibration.HasBeenWarnedInSession);
            calibration.HasBeenWarned = true;
            Assert.True(calibration.HasBeenWarnedInSession);
            Assert.Equal(DateTime.Today, calibration.LastWarningTime?.Date);

            Assert.True(calibration.IsCalibrationValid(12, 10));
            Assert.False(calibration.IsCalibrationValid(12, 2));
            Assert.True(calibration.IsCalibrationValid(0, 0));
        }
    }
}

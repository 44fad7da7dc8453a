/*
 * Checks TransducerCalibration's binary round trip, level lookup, trimming and due-date logic, and
 * TransducerManager's import into the device's calibration storage. That storage is a mock backed
 * by a list, so Add and Remove show their effect directly in what the manager sees through
 * Calibrations.
 */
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
            // ToBinary and FromBinary carry the id, serial, time and levels, and Equals then
            // compares these contents.
            Assert.True(copy.FromBinary(calibration.ToBinary()));

            Assert.Equal("B71", copy.TransducerId);
            Assert.Equal("S1", copy.GetSerial(Earside.Left));
            // GetTime without an ear gives the left ear's time, the only one set.
            Assert.Equal(new DateTime(2026, 3, 1), copy.GetTime());
            // There is no level at 3000 Hz. GetLevel falls back to the nearest calibrated
            // frequency, 4000 (1000 Hz away) rather than 1000 (2000 Hz away), while TryGetLevel
            // gives null.
            Assert.Equal(12, copy.GetLevel(Earside.Left, SignalType.Tone, 3000));
            Assert.Null(copy.TryGetLevel(Earside.Left, SignalType.Tone, 3000));
            Assert.False(copy.IsCalibrated(Earside.Right));
            Assert.True(copy.Equals(calibration));

            // Trim keeps only the listed frequencies, dropping 4000.
            copy.Trim(new[] { 1000 });
            Assert.Equal(new[] { 1000 }, copy.GetCalibratedFrequencies(Earside.Left, SignalType.Tone));
            // Three bytes are not a valid binary form, so FromBinary reports false.
            Assert.False(copy.FromBinary(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void AWarningMarksTheSessionAndADueCalibrationExpiresAfterTheGracePeriod()
        {
            var calibration = new TransducerCalibration();
            // Last calibrated twelve months and five days ago, which is five days past a 12-month
            // interval.
            calibration.SetTime(Earside.Left, DateTime.Now.AddMonths(-12).AddDays(-5));

            Assert.False(calibration.HasBeenWarnedInSession);
            calibration.HasBeenWarned = true;
            Assert.True(calibration.HasBeenWarnedInSession);
            Assert.Equal(DateTime.Today, calibration.LastWarningTime?.Date);

            // Five days overdue is within a grace of 10 but past one of 2, and an interval of 0
            // counts as valid whatever the age.
            Assert.True(calibration.IsCalibrationValid(12, 10));
            Assert.False(calibration.IsCalibrationValid(12, 2));
            Assert.True(calibration.IsCalibrationValid(0, 0));
        }
    }
}

namespace Cores.Core.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Hardware;
    using Moq;

    public class TransducerManagerTests
    {
        [Fact]
        public void ACalibrationFileIsLoadedIntoTheDeviceStorageAndDeletedFromIt()
        {
            var stored = new List<ITransducerCalibration>();
            var storage = new Mock<IAudiometerCalibrationStorage>();
            storage.Setup(s => s.Calibrations).Returns(stored);
            // Add and Remove write through to the same list that the mock's Calibrations returns.
            storage.Setup(s => s.Add(It.IsAny<ITransducerCalibration>())).Callback<ITransducerCalibration>(stored.Add);
            storage.Setup(s => s.Remove(It.IsAny<string>())).Callback<string>(id => stored.RemoveAll(c => c.TransducerId == id));
            storage.Setup(s => s.Save()).Returns(true);
            var device = new Mock<IHardwareDevice>();
            device.Setup(d => d.GetInterface<IAudiometerCalibrationStorage>()).Returns(storage.Object);
            var hardware = new Mock<IHardware>();
            hardware.Setup(h => h.Device).Returns(device.Object);
            var core = new global::Cores.Core.Aud.AudCore { Hardware = hardware.Object };
            var manager = core.TransducerManager;

            var file = Path.GetTempFileName();
            var calibration = new TransducerCalibration { TransducerId = "DD45" };
            calibration.SetLevel(Earside.Right, SignalType.Tone, 1000, 3);
            calibration.Export(file);

            Assert.True(manager.ImportCalibration(file));
            // Importing the same file again replaces the entry with that id instead of adding a
            // second one, as Single below requires.
            Assert.True(manager.ImportCalibration(file));
            Assert.Equal(3, stored.Single().GetLevel(Earside.Right, SignalType.Tone, 1000));
            Assert.Same(hardware.Object, manager.Hardware);

            manager.DeleteCalibration(stored.Single());
            Assert.Empty(stored);
            storage.Setup(s => s.IsReadOnly).Returns(true);
            // Read-only storage refuses the import.
            Assert.False(manager.ImportCalibration(file));
            File.Delete(file);
        }
    }
}

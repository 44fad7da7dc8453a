/*
 * Round-trips a speaker calibration through SpeakerCalibrationManager's file. One manager saves
 * it, and a second manager on the same path loads it and finds it by its Guid.
 */
using System.IO;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Cores.Core.RemHit;
using Xunit;

namespace Cores.Core.Tests
{
    public class SpeakerCalibrationManagerTests
    {
        [Fact]
        public void SavedSpeakerCalibrationsAreReadBackByTheirGuid()
        {
            // The random subdirectory is not created here, so Save has to create it; the recursive
            // delete at the end removes it.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "RemSpeaker.remcal");
            var calibration = new SpeakerCalibration
            {
                Name = "FF front",
                OutputType = OutputType.FF,
                LeftCalibration = new SpeakerCalibrationData { InputGain = -3, ResultPoints = new[] { new GainPoint(1000, 1.5) } },
            };
            var manager = new SpeakerCalibrationManager(path);
            manager.SpeakerCalibrations.Add(calibration);
            manager.Save();

            var read = new SpeakerCalibrationManager(path).GetSpeakerCalibration(calibration.Guid);
            Assert.Equal("FF front", read.Name);
            Assert.Equal(OutputType.FF, read.OutputType);
            Assert.Equal(-3, read.LeftCalibration.InputGain);
            Assert.Equal(1.5, Assert.Single(read.LeftCalibration.ResultPoints).Gain);
            // A side that was never set comes back null, not as empty data.
            Assert.Null(read.RightCalibration);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}

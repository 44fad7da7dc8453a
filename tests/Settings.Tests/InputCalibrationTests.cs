/*
 * Checks that an input gain set on one calibration settings object is persisted: a second object
 * built on the same mocked data folder reads it back.
 */
using System;
using System.IO;
using Common.Config.Suite.Aud;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace Settings.Tests
{
    public class InputCalibrationTests : IDisposable
    {
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "input-calibration-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_dataPath))
                Directory.Delete(m_dataPath, true);
        }

        // An input gain the user calibrates is kept on disk, whether or not the settings object is ever finalized.
        [Fact]
        public void ACalibratedInputGain_IsReadBackByTheNextSettings()
        {
            SuiteProps.Configuration = Mock.Of<IConfiguration>(c => c.DataPath == m_dataPath);
            var settings = new InputCalibrationSettings();

            settings.SetInputGain(SignalType.Microphone, Earside.Left, -6.5);

            Assert.Equal(-6.5, new InputCalibrationSettings().TryGetInputGain(SignalType.Microphone, Earside.Left));
            // The first object stays alive until after the read, so the value must already be on
            // disk and cannot have been written by a finalizer.
            GC.KeepAlive(settings);
        }
    }
}

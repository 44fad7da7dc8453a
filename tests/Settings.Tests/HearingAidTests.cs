using System;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace Settings.Tests
{
    public class HearingAidTests : IDisposable
    {
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "aids-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_dataPath))
                Directory.Delete(m_dataPath, true);
        }

        // The HIT reference test gain averages over the HFA frequencies, I/O and attack/release run
        // at the AGC frequencies: the default hearing aid has them; a saved one keeps its own.
        [Fact]
        public void DefaultHearingAidHasTheHfaAndAgcFrequencies_ASavedOneLoadsItsOwn()
        {
            SuiteProps.Configuration = Mock.Of<IConfiguration>(c => c.DataPath == m_dataPath);
            var manager = new HearingAidManager();
            Assert.Equal(new[] { 1000, 1600, 2500 }, manager.GetDefault().HfaFrequencies);
            Assert.Equal(new[] { 1000 }, manager.LeftHearingAid.AgcTestFrequencies);

            var aid = new HearingAidSettings();
            aid.HfaFrequencies.Remove(1600);
            aid.AgcTestFrequencies[0] = 2000;
            manager.SavePreset("Mine", aid);
            var loaded = new HearingAidSettings();

            Assert.True(loaded.Load(Path.Combine(m_dataPath, "HearingAids", "Mine.haid")));
            Assert.Equal(new[] { 1000, 2500 }, loaded.HfaFrequencies);
            Assert.Equal(new[] { 2000 }, loaded.AgcTestFrequencies);
        }

        // Saving a loaded preset under a new name makes a new preset file and leaves the one it was loaded from as it was.
        [Fact]
        public void ALoadedPresetSavedUnderANewName_LeavesItsOwnFileAsItWas()
        {
            SuiteProps.Configuration = Mock.Of<IConfiguration>(c => c.DataPath == m_dataPath);
            new HearingAidManager().SavePreset("Mine", new HearingAidSettings());
            var preset = new HearingAidManager().AvailableHearingAidPresets.Single(p => p.Name == "Mine");

            preset.SaveAs("Copy");

            var mine = new HearingAidSettings();
            var copy = new HearingAidSettings();
            Assert.True(mine.Load(Path.Combine(m_dataPath, "HearingAids", "Mine.haid")));
            Assert.True(copy.Load(Path.Combine(m_dataPath, "HearingAids", "Copy.haid")));
            Assert.Equal("Mine", mine.Name);
            Assert.Equal("Copy", copy.Name);
        }
    }
}

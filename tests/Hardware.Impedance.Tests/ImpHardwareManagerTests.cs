/*
 * Provides a second impedance plug-in for the host to load, then tests the plug-in manager and
 * licence checks. The test copies the MT10v2 assembly and this assembly as *.imp.dll files into a
 * fresh temporary folder, together with a file that is not an assembly. The manager must list only
 * the real sources and select the one the device setting names. It must also switch, and stop the
 * previous source, when that setting changes. The same temporary folder serves as the install path
 * and as the `SuiteProps` data path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Config.TestSettings.Impedance;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Hardware.Impedance.MT10v2;
using Tests.Shared;
using Xunit;

namespace Hardware.Impedance
{
    // Beside a real plug-in (MT10v2), this test assembly is copied into the install folder as an
    // *.imp.dll: the host finds this enumerator in it by name.
    public class ImpSourceEnumerator : IImpSourceEnumerator
    {
        /// <summary>
        /// The one source in this enumerator has the fixed name "OtherImp", and each call creates a
        /// new `TestImpSource` with that name.
        /// </summary>
        private class Creator : IImpSourceCreator
        {
            public string Name => "OtherImp";
            public IImpSource CreateImpSource() => new TestImpSource(Name);
        }

        public IImpSourceCreator[] ImpSources => new IImpSourceCreator[] { new Creator() };
    }

    /// <summary>
    /// This source only records whether it was started, so the tests can see whether the manager
    /// stopped it.
    /// </summary>
    public class TestImpSource : BaseImpSource
    {
        private bool m_isStarted;

        public TestImpSource(string name) { Name = name; }

        public override string Name { get; }
        public override void Start() { m_isStarted = true; }
        public override void Stop() { m_isStarted = false; }
        public override bool IsStarted => m_isStarted;

        /// <summary>
        /// The licence check uses the tag "TestTymp", the given serial and a fixed password. The
        /// tests place a key file named after the tag and serial beside this assembly.
        /// </summary>
        public bool HasLicense(string serial) => CheckLicense("TestTymp", serial, "pw");
    }
}

namespace Hardware.Impedance.Tests
{
    /// <summary>
    /// This settings manager has one `ImpSettings` object for all callers. `GetSetting` returns
    /// null for any other type, and save, load, import and export do nothing.
    /// </summary>
    internal class SettingsManager : ISettingsManager
    {
        public readonly ImpSettings ImpSettings = new ImpSettings();
        public T GetSetting<T>() where T : class => ImpSettings as T;
        public bool IsReadOnly { get; set; }
        public void Load(Common.Interfaces.Access.IUser user) { }
        public void Save() { }
        public void SaveSetting<T>(T setting, string fileName = null) where T : class { }
        public bool Export(string filePath, Common.Interfaces.Enums.ModuleId[] moduleIds = null) => false;
        public bool Import(string filePath) => false;
        public IEnumerable<Common.Interfaces.Enums.ModuleId> GetExportModules() => new Common.Interfaces.Enums.ModuleId[0];
    }

    // The plug-ins read their data folder from the one SuiteProps.Configuration.
    [Collection("SuiteProps")]
    public class ImpHardwareManagerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "imp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The key path lies next to the test assembly and is named from the tag and serial that
        /// `HasLicense("123")` checks.
        /// </summary>
        private readonly string m_key = Path.Combine(Path.GetDirectoryName(typeof(TestImpSource).Assembly.Location), "TestTymp_123.key");
        private readonly SettingsManager m_settings = new SettingsManager();

        public void Dispose()
        {
            File.Delete(m_key);
            // Errors from deleting the folder are ignored, so a failed cleanup never fails a test.
            try { Directory.Delete(m_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void ManagerLoadsThePlugInsOfTheInstallFolderAndFollowsTheDeviceSetting()
        {
            Directory.CreateDirectory(m_dir);
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["DataPath"] = m_dir });
            File.Copy(typeof(MT10v2ImpSource).Assembly.Location, Path.Combine(m_dir, "MT10v2.imp.dll"));
            File.Copy(typeof(ImpSourceEnumerator).Assembly.Location, Path.Combine(m_dir, "Test.imp.dll"));
            File.WriteAllText(Path.Combine(m_dir, "Broken.imp.dll"), "not an assembly");
            m_settings.ImpSettings.Device = "MT10v2";

            using (var manager = new ImpHardwareManager(Fake<IConfiguration>.Create(new Dictionary<string, object> { ["SettingsManager"] = m_settings, ["InstallPath"] = m_dir })))
            {
                // The names are sorted, because the order of the folder scan is not fixed. The
                // broken file adds no entry.
                Assert.Equal(new[] { "MT10v2", "OtherImp" }, manager.AvailableImps.OrderBy(n => n));
                var first = manager.SelectedImp;
                Assert.Equal("MT10v2", first.Name);
                first.Start();

                // Changing the device setting, with no further call, makes the manager select the
                // new source and stop the old one.
                m_settings.ImpSettings.Device = "OtherImp";

                Assert.Equal("OtherImp", manager.SelectedImp.Name);
                Assert.False(first.IsStarted);
                // `GetImp` returns the same instance as before, not a new one, and returns null
                // for an unknown name.
                Assert.Same(first, manager.GetImp("MT10v2"));
                Assert.Null(manager.GetImp("Missing"));
            }
        }

        [Fact]
        public void LicenceIsRefusedWithoutAKeyMadeForTheSerial()
        {
            var source = new TestImpSource("TestImp");
            // With no key file, the licence is refused.
            Assert.False(source.HasLicense("123"));

            // A key file in its place that was not made (encrypted) for the tag and serial.
            File.WriteAllBytes(m_key, Encoding.UTF8.GetBytes("TestTymp|123"));
            Assert.False(source.HasLicense("123"));
        }
    }
}

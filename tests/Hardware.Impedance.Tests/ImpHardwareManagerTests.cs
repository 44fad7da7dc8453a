using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Config.TestSettings.Impedance;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Setup;
using Xunit;

namespace Hardware.Impedance
{
    // This test assembly is itself the plug-in: the test copies it into the install folder as an
    // *.imp.dll, and the host finds these two types in it by name.
    public class ImpSourceCreator : IImpSourceCreator
    {
        public string Name => "TestImp";
        public IImpSource CreateImpSource() => new TestImpSource(Name);
    }

    public class ImpSourceEnumerator : IImpSourceEnumerator
    {
        private class Creator : IImpSourceCreator
        {
            public string Name => "OtherImp";
            public IImpSource CreateImpSource() => new TestImpSource(Name);
        }

        public IImpSourceCreator[] ImpSources => new IImpSourceCreator[] { new Creator() };
    }

    public class TestImpSource : BaseImpSource
    {
        private bool m_isStarted;

        public TestImpSource(string name) { Name = name; }

        public override string Name { get; }
        public override void Start() { m_isStarted = true; }
        public override void Stop() { m_isStarted = false; }
        public override bool IsStarted => m_isStarted;

        public bool HasLicense(string serial) => CheckLicense("TestTymp", serial, "pw");
    }
}

namespace Hardware.Impedance.Tests
{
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

    public class ImpHardwareManagerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "imp-" + Guid.NewGuid().ToString("N"));
        private readonly string m_key = Path.Combine(Path.GetDirectoryName(typeof(TestImpSource).Assembly.Location), "TestTymp_123.key");
        private readonly SettingsManager m_settings = new SettingsManager();

        public void Dispose()
        {
            File.Delete(m_key);
            try { Directory.Delete(m_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void ManagerLoadsThePlugInsOfTheInstallFolderAndFollowsTheDeviceSetting()
        {
            Directory.CreateDirectory(m_dir);
            File.Copy(typeof(ImpSourceCreator).Assembly.Location, Path.Combine(m_dir, "Test.imp.dll"));
            File.WriteAllText(Path.Combine(m_dir, "Broken.imp.dll"), "not an assembly");
            m_settings.ImpSettings.Device = "TestImp";

            using (var manager = new ImpHardwareManager(null, m_settings, m_dir))
            {
                Assert.Equal(new[] { "TestImp", "OtherImp" }, manager.AvailableImps);
                var first = manager.SelectedImp;
                Assert.Equal("TestImp", first.Name);
                first.Start();

                m_settings.ImpSettings.Device = "OtherImp";

                Assert.Equal("OtherImp", manager.SelectedImp.Name);
                Assert.False(first.IsStarted);
                Assert.Same(first, manager.GetImp("TestImp"));
                Assert.Null(manager.GetImp("Missing"));
            }
        }

        [Fact]
        public void LicenceIsRefusedWithoutAKeyMadeForTheSerial()
        {
            var source = new TestImpSource("TestImp");
            Assert.False(source.HasLicense("123"));

            // A key file in its place that was not made (encrypted) for the tag and serial.
            File.WriteAllBytes(m_key, Encoding.UTF8.GetBytes("TestTymp|123"));
            Assert.False(source.HasLicense("123"));
        }
    }
}

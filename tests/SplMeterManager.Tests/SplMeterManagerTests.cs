using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace Hardware.SplMeters.Tests
{
    internal class SettingsManager : ISettingsManager
    {
        private readonly Dictionary<Type, object> m_settings = new Dictionary<Type, object>();
        public T GetSetting<T>() where T : class
        {
            if (!m_settings.TryGetValue(typeof(T), out object setting))
                m_settings[typeof(T)] = setting = Activator.CreateInstance(typeof(T));
            return (T)setting;
        }
        public bool IsReadOnly { get; set; }
        public void Load(Common.Interfaces.Access.IUser user) { }
        public void Save() { }
        public void SaveSetting<T>(T setting, string fileName = null) where T : class { }
        public bool Export(string filePath, Common.Interfaces.Enums.ModuleId[] moduleIds = null) => false;
        public bool Import(string filePath) => false;
        public IEnumerable<Common.Interfaces.Enums.ModuleId> GetExportModules() => new Common.Interfaces.Enums.ModuleId[0];
    }

    public class SplMeterManagerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "sml-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            try { Directory.Delete(m_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void ManagerLoadsTheMeterPlugInsAndHoldsTheSelectedMeter()
        {
            Directory.CreateDirectory(m_dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LarsonDavis800B.sml"), Path.Combine(m_dir, "LarsonDavis800B.sml"));
            File.WriteAllText(Path.Combine(m_dir, "Broken.sml"), "not an assembly");
            var settingsManager = SeldavexServiceProvider.Register<ISettingsManager>(new SettingsManager());

            var manager = new SplMeterManager(settingsManager, m_dir);
            var changed = new List<string>();
            manager.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal(2, manager.SplMeters.Count);
            Assert.Equal("Larson Davis 800B", manager.SplMeters[1]);
            Assert.Null(manager.SplMeter);

            settingsManager.GetSetting<SplManagerSettings>().SelectedSplMeterName = "Larson Davis 800B";

            Assert.Equal(new[] { nameof(SplMeterManager.SplMeter) }, changed);
            Assert.Equal("Larson Davis 800B", manager.SplMeter.Name);
            Assert.Null(manager.SplMeter.Information.Serial);
        }
    }
}

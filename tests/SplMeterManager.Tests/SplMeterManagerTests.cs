using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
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
        private readonly string m_broken = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Broken.sml");

        public void Dispose()
        {
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            File.Delete(m_broken);
        }

        [Fact]
        public void ManagerLoadsTheMeterPlugInsBesideTheProgramAndHoldsTheSelectedMeter()
        {
            // The tests stand for the program: the meter plug-in is built beside them.
            Application.ResourceAssembly = typeof(SplMeterManagerTests).Assembly;
            File.WriteAllText(m_broken, "not an assembly");
            var settingsManager = SeldavexServiceProvider.Register<ISettingsManager>(new SettingsManager());

            var manager = new SplMeterManager(Fake<IConfiguration>.Create(new Dictionary<string, object> { ["SettingsManager"] = settingsManager }));
            var changed = new List<string>();
            manager.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal(2, manager.SplMeters.Count);
            Assert.Equal("Larson Davis 800B", manager.SplMeters[1]);
            Assert.Null(manager.SplMeter);

            settingsManager.GetSetting<SplManagerSettings>().SelectedSplMeterName = "Larson Davis 800B";

            Assert.Equal(new[] { nameof(SplMeterManager.SplMeter) }, changed);
            Assert.Equal("Larson Davis 800B", manager.SplMeter.Name);
            Assert.Null(manager.SplMeter.Information.Serial);

            // A meter plugged in is connected when its serial and calibration time are read.
            CSPLMeter.Plug("LD123", new DateTime(2024, 5, 1));
            try
            {
                Assert.Equal("LD123", manager.SplMeter.Information.Serial);
                Assert.Equal(new DateTime(2024, 5, 1), manager.SplMeter.Information.CalibrationTime);
            }
            finally
            {
                CSPLMeter.Unplug();
            }
        }
    }
}

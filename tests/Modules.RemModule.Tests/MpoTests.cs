using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Config;
using Common.Data.Common;
using Common.Data.Rem.ReXr;
using Common.Data.SQLite;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.Mpo;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;

namespace Modules.RemModule.Tests
{
    public class MpoTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "mpo-" + Guid.NewGuid().ToString("N"));
        private readonly IHardware m_hardware = AwrcHardware.Plug("mpo-awrc", 10);

        public void Dispose()
        {
            ((IDisposable)m_hardware.Device).Dispose();
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            SeldavexServiceProvider.UnRegister<IAccessManager>();
            SeldavexServiceProvider.UnRegister<IKeyboardOverrider>();
            SeldavexServiceProvider.UnRegister<IModuleController>();
            SuiteProps.Configuration = null;
            DatabaseManager.Sessions.Clear();
            CModeSwitch.Unplug("mpo-awrc");
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        // The program's start on an AWRC whose probes hear its speaker 10 dB up; the MPO signal (ISTS)
        // is the track of the module's playlist (the stand-in plays it as white noise until ended).
        // MPO starts in dual plot, the default, plays its track twice and stores each ear's maximum.
        [Fact]
        public void MpoStartedInDualPlotEndsAfterItsRunsWithEachEarsMaximumStored()
        {
            var tracks = Directory.CreateDirectory(Path.Combine(m_dir, "AudioTracks")).FullName;
            File.WriteAllText(Path.Combine(tracks, "IstsMpo.playlist"), "[Tracks]\nists.wav\n");
            File.WriteAllBytes(Path.Combine(tracks, "ists.wav"), new byte[0]);
            var values = new Dictionary<string, object> { ["CommonSettingsPath"] = m_dir, ["DataPath"] = m_dir, ["DefaultSettingsPath"] = m_dir, ["CompanyDataPath"] = m_dir, ["AudioTracksPath"] = tracks };
            var configuration = SeldavexServiceProvider.Register<IConfiguration>(Fake<IConfiguration>.Create(values));
            SuiteProps.Configuration = configuration;
            var settings = new SettingsManager(configuration);
            values["SettingsManager"] = settings;
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.GetHardware(ModuleId.Rem)).Returns(m_hardware);
            controller.Setup(c => c.SettingsManager).Returns(settings);
            controller.Setup(c => c.Configuration).Returns(configuration);
            controller.Setup(c => c.Sessions).Returns(DatabaseManager.Sessions);
            controller.Setup(c => c.Database).Returns(new SQLiteDatabase(Path.Combine(m_dir, "rem.db")));
            controller.Setup(c => c.EarsideController).Returns(new EarsideController());
            SeldavexServiceProvider.Register<IAccessManager>(new Mock<IAccessManager>().Object);
            var keyboard = SeldavexServiceProvider.Register<IKeyboardOverrider>(new Mock<IKeyboardOverrider>().Object);
            controller.Setup(c => c.KeyboardOverrider).Returns(keyboard);
            SeldavexServiceProvider.Register<IModuleController>(controller.Object);
            var module = new ModuleCreator().CreateModule(controller.Object);
            controller.Setup(c => c.SelectedModule).Returns(module);
            module.Parameters = new List<object> { TestId.MPO };
            module.Activate();

            var mpo = Assert.IsType<MpoTestViewModel>(((RemModule)module).ViewModel.SelectedTest);
            Assert.True(mpo.UseDualPlot);
            mpo.StartCommand.Execute(null);
            Assert.True(mpo.IsRunning);
            // Each ear measured, the track plays to its end twice (the number of runs).
            var control = mpo.RemViewModel.RemCore.MpoControl;
            for (int i = 0; i < 300 && (control.MakeMpo(Earside.Left).Length == 0 || control.MakeMpo(Earside.Right).Length == 0); i++) Thread.Sleep(100);
            CPixMediaFileProducer.EndFiles();
            Assert.True(mpo.IsRunning);
            CPixMediaFileProducer.EndFiles();

            Assert.False(mpo.IsRunning);
            foreach (var earside in new[] { Earside.Left, Earside.Right })
            {
                var session = DatabaseManager.Sessions.Single(s => s.ModuleId == ModuleId.Rem && s.Earside == earside);
                var curve = session.OfType<ReXrDataSet>().Single(d => d.TestId == TestId.MPO).Single();
                // 90 dB of white noise put 70.2 dB in the third octave at 1 kHz; the probe hears 10 dB more.
                Assert.InRange(curve.Points.Single(p => p.Frequency == 1000).Output, 79.5, 81);
                Assert.Equal(90, curve.Conditions.SignalLevel);
            }
            module.Deactivate();
        }
    }
}

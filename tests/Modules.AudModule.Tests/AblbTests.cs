using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config;
using Common.Data.Aud.Ablb;
using Common.Data.Common;
using Common.Data.SQLite;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Cores.Core.Aud;
using Hardware.ONEHardware;
using Modules.AudModule.ViewModels.Ablb;
using Modules.BaseModule.ViewModels.Common;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;
using SelviTix.Studio.ViewModels;
using Tests.Shared;
using Xunit;

namespace Modules.AudModule.Tests
{
    public class AblbTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "aud-" + Guid.NewGuid().ToString("N"));
        private readonly OneHardware m_hardware = new OneHardware("aud-one");

        public void Dispose()
        {
            ((ONE)m_hardware.Device).Dispose();
            SeldavexServiceProvider.UnRegister<IAudCore>();
            SeldavexServiceProvider.UnRegister<IAccessManager>();
            SeldavexServiceProvider.UnRegister<IKeyboardOverrider>();
            SeldavexServiceProvider.UnRegister<IModuleController>();
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            SeldavexServiceProvider.UnRegister<IDialogHelper>();
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            DatabaseManager.Sessions.Clear();
            CModeSwitch.Unplug("aud-one");
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        /// <summary>The level the ONE puts out on a line of its mixer: the earphone's maximum, damped as the line's row says.</summary>
        private static double Level(CModeSwitch.Device device, int line) =>
            134.3 + 20 * Math.Log10(Enumerable.Range(0, 8).Max(input => BitConverter.ToInt16(device.Registers[0x34], (line * 8 + input) * 2)) / 32767.0);

        // A ONE whose storage maps TDH39 to its earphone output and holds its calibration: the AUD
        // module opens it on activation, and ABLB presents the tone on both ears at the levels set
        // over the earphone's reference levels, through a frequency step, and stores the pair.
        [Fact]
        public void AblbPresentsTheToneOnBothEarsOverTheMappedTransducersReference()
        {
            var device = new CModeSwitch.Device(4096) { Model = "ONE" };
            CModeSwitch.Plug("aud-one", device);
            using (var one = (ONE)new OneHardware("aud-one").Device)
            {
                Assert.True(one.Open(false));
                var storage = one.GetInterface<IAudiometerCalibrationStorage>();
                var map = new TransducerOutputMap();
                map.OutputMap[OutputType.AC1] = new TransducerManager().CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);
                storage.OutputMap = map;
                var calibration = new TransducerCalibration { TransducerId = "TDH39" };
                foreach (var frequency in new[] { 500, 1000, 2000 })
                {
                    calibration.SetLevel(Earside.Left, SignalType.Tone, frequency, 0);
                    calibration.SetLevel(Earside.Right, SignalType.Tone, frequency, 0);
                }
                Assert.True(calibration.Save(storage));
            }
            SeldavexServiceProvider.UnRegister<IAudCore>();

            // The program's start: a fresh device, the settings, the module.
            Directory.CreateDirectory(m_dir);
            var values = new Dictionary<string, object> { ["CommonSettingsPath"] = m_dir, ["DataPath"] = m_dir, ["DefaultSettingsPath"] = m_dir, ["CompanyDataPath"] = m_dir };
            SuiteProps.Configuration = Fake<IConfiguration>.Create(values);
            var settings = new SettingsManager(SuiteProps.Configuration);
            values["SettingsManager"] = settings;
            // The host (a rooted program key keeps its data folder in the test's folder) connects the store.
            var host = StudioHost.Create(new ConfigurationNS.Configuration(Path.Combine(m_dir, "aud"), typeof(AblbTests).Assembly) { InstallPath = m_dir });
            var dialog = new Mock<IDialogHelper>();
            host.Set("<DialogHelper>k__BackingField", dialog.Object);
            SeldavexServiceProvider.Register<IDialogHelper>(dialog.Object);
            var database = host.ConnectDatabase();
            host.Set("<Database>k__BackingField", database);
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.GetHardware(ModuleId.Aud)).Returns(m_hardware);
            controller.Setup(c => c.SettingsManager).Returns(settings);
            controller.Setup(c => c.Configuration).Returns(SuiteProps.Configuration);
            controller.Setup(c => c.Sessions).Returns(DatabaseManager.Sessions);
            controller.Setup(c => c.Database).Returns(database);
            controller.Setup(c => c.DialogHelper).Returns(new Mock<IDialogHelper>().Object);
            controller.Setup(c => c.EarsideController).Returns(new EarsideController());
            SeldavexServiceProvider.Register<IAccessManager>(new Mock<IAccessManager>().Object);
            SeldavexServiceProvider.Register<IKeyboardOverrider>(new Mock<IKeyboardOverrider>().Object);
            SeldavexServiceProvider.Register<IModuleController>(controller.Object);
            var module = new AudModule(controller.Object);
            controller.Setup(c => c.SelectedModule).Returns(module);
            // Started on ABLB (-test Ablb -calibrate): no calibration check is queued.
            module.Parameters = new List<object> { TestId.Ablb, "calibrate" };
            module.Activate();

            var ablb = Assert.IsType<AblbTestViewModel>(module.ViewModel.SelectedTest);
            ablb.LeftLevel = 90;
            ablb.RightLevel = 100;
            ablb.CommandExecuter(Commands.AblbStart);
            Assert.True(ablb.Audiometer.Channels[0].IsSignalPresented);
            // TDH39 on its NBS 9-A coupler: 7 dB at 1 kHz, 9 dB at 2 kHz.
            Assert.Equal(97, Level(device, 0), 1);
            Assert.Equal(107, Level(device, 1), 1);

            ablb.FrequencyUpCommand.Execute(null);
            Assert.Equal(2000, ablb.Frequency);
            Assert.Equal(99, Level(device, 0), 1);
            Assert.Equal(109, Level(device, 1), 1);

            // Without a client the pair goes into the module's session, which saving gives the client.
            ablb.StoreCommand.Execute(null);
            var session = DatabaseManager.Sessions.Single(s => s.ModuleId == ModuleId.Aud);
            var point = session.OfType<AblbDataSet>().Single().Single().Single();
            Assert.Equal((2000, 90, 100), (point.Frequency, point.LevelLeft, point.LevelRight));

            // Closing asks about it: Cancel keeps the program open. Yes shows the client selector, where
            // OK with no client picked saves nothing and keeps the program open; once the user chooses
            // a client, the pair is saved into it.
            var client = database.CreateClient();
            Assert.True(client.Save());
            var answer = ButtonType.CancelClose;
            IClient picked = null;
            dialog.Setup(d => d.ShowDialog(It.IsAny<IDialogViewModel>())).Returns(() => answer);
            dialog.Setup(d => d.ShowWindow(It.IsAny<IWindowViewModel>(), (Rect?)null, true)).Callback<IWindowViewModel, Rect?, bool>((selector, rect, modal) =>
            {
                selector.GetType().GetProperty("SelectedClient").SetValue(selector, picked);
                ((ICommand)selector.GetType().GetProperty("SelectClientCommand").GetValue(selector)).Execute(null);
            });
            Assert.False(host.CloseApplication());
            answer = ButtonType.YesOkAndNew;
            Assert.False(host.CloseApplication());
            Assert.True(session.HasNewData);
            Assert.Null(session.Client);
            picked = client;
            Assert.True(host.SaveSessions(true));
            dialog.Verify(d => d.ShowDialog(It.IsAny<IDialogViewModel>()), Times.Exactly(3));
            ((SQLiteDatabase)database).Disconnect();
            Assert.Equal(ConnectionResult.Success, database.Connect());
            session = database.Single(c => Equals(c.DatabaseKey, client.DatabaseKey)).Sessions.Single(s => s.ModuleId == ModuleId.Aud);
            point = session.OfType<AblbDataSet>().Single().Single().Single();
            Assert.Equal((2000, 90, 100), (point.Frequency, point.LevelLeft, point.LevelRight));
            module.Deactivate();
        }
    }
}

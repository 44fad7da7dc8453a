using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Common.Config;
using Common.Config.Suite;
using Common.Data.Aud.Audiometry;
using Common.Data.Common;
using Common.Data.SQLite;
using Common.Data.VROA;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Cores.Core.Aud;
using Hardware.CommonHardware;
using Hardware.ONEHardware;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROA.AUXControl;
using Modules.VROAModule.Base;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;
using Moq;
using Tests.Shared;
using Xunit;

namespace Modules.VROAModule.Tests
{
    /// <summary>
    /// The VROA module as the program opens it, on a ONE whose storage maps insert earphones, with the local
    /// store: the traditional VRA test on the tester's keys and commands. Under Mono the tests run with the
    /// remote display (the local one lists the screens through X) and with the program started to calibrate
    /// (the calibration check is queued through a dispatcher call Mono lacks).
    /// </summary>
    public class VraTrialTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "vra-" + Guid.NewGuid().ToString("N"));
        private readonly Mock<IModuleController> m_controller = new Mock<IModuleController>();
        private VROAModule m_module;
        private OneHardware m_hardware;

        public void Dispose()
        {
            m_module?.Deactivate();
            (m_hardware?.Device as IDisposable)?.Dispose();
            SuiteProps.Configuration = null;
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            CModeSwitch.Unplug("vra");
            Directory.Delete(m_dir, true);
        }

        /// <summary>Opens the module at the traditional VRA test for a client of the store.</summary>
        private unsafe TraditionalVRATestViewModel Open(SQLiteDatabase database, byte features = 0)
        {
            Directory.CreateDirectory(m_dir);
            var device = new CModeSwitch.Device(4096) { Model = "ONE" };
            // The features the device's signature grants, a bit for each AUD feature.
            device.Signature[4] = features;
            CModeSwitch.Plug("vra", device);
            var hardware = m_hardware = new OneHardware("vra");
            var storage = new AudiometerEpromStorage(hardware, CModeSwitch.Create("vra", IntPtr.Zero, IntPtr.Zero), 0);
            var map = new TransducerOutputMap();
            map.OutputMap[OutputType.AC1] = new TransducerManager().CreateTransducer("EARTONE3A", TransducerType.AC, TransducerSubType.Inserts);
            storage.OutputMap = map;
            var calibration = new TransducerCalibration { TransducerId = "EARTONE3A" };
            foreach (var frequency in new[] { 250, 500, 1000, 2000, 4000 })
                calibration.SetLevel(Earside.Left, SignalType.Tone, frequency, 0);
            Assert.True(calibration.Save(storage));

            // The program's folders: its settings in the data folder, the key map it ships beside it.
            var configuration = new Mock<IConfiguration>();
            configuration.SetupGet(c => c.DataPath).Returns(m_dir);
            configuration.SetupGet(c => c.CommonSettingsPath).Returns(m_dir);
            configuration.SetupGet(c => c.ProtectedSettingsPath).Returns(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Settings"));
            var settings = new SettingsManager(configuration.Object);
            configuration.SetupGet(c => c.SettingsManager).Returns(settings);
            SuiteProps.Configuration = configuration.Object;
            var keyboard = new Mock<IKeyboardOverrider>();
            keyboard.SetupAllProperties();
            SuiteProps.Register<IKeyboardOverrider>(keyboard.Object);
            SuiteProps.Register<KeyMapSettings>(new KeyMapSettings());
            SuiteProps.Register<IAccessManager>(Mock.Of<IAccessManager>());

            Assert.Equal(ConnectionResult.Success, database.Connect());
            var client = database.CreateClient();
            Assert.True(client.Save());
            Assert.True(DatabaseManager.SelectClient(client));
            m_controller.Setup(c => c.Sessions).Returns(DatabaseManager.Sessions);
            m_controller.Setup(c => c.Database).Returns(database);
            m_controller.Setup(c => c.SettingsManager).Returns(settings);
            m_controller.Setup(c => c.Configuration).Returns(configuration.Object);
            m_controller.Setup(c => c.EarsideController).Returns(new EarsideController());
            m_controller.Setup(c => c.KeyboardOverrider).Returns(keyboard.Object);
            settings.GetSetting<VROASettings>().EnableLogging = true;
            settings.GetSetting<VROASettings>().EnableNST = false;
            settings.GetSetting<VRACommonSettings>().IsLocalPresentation = false;
            settings.GetSetting<VRACommonSettings>().EnableIPBroadcast = false;

            // Offered only with the audiometer's device; the host selects it, then activates it.
            m_module = new VROAModule(m_controller.Object) { Parameters = new List<object> { TestId.TraditionalVRA, "calibrate VROA" } };
            Assert.False(m_module.IsAvailable);
            m_controller.Setup(c => c.GetHardware(It.IsIn(ModuleId.VROA, ModuleId.Aud))).Returns(hardware);
            Assert.True(m_module.IsAvailable);
            m_controller.Setup(c => c.SelectedModule).Returns(m_module);
            m_module.Activate();

            var vra = (VROAViewModel)m_module.ViewModel;
            // The module's tool bar (talk forward opens the AUX control) and the test's AUX tools.
            Assert.IsType<ToolbarView>(vra.Tools);
            Assert.IsType<AuxToolView>(vra.ToolControls);
            vra.Earside = Earside.Left;
            var test = Assert.IsType<TraditionalVRATestViewModel>(vra.SelectedTest);
            test.SignalType = SignalType.Tone;
            return test;
        }

        // A trial after the client changed: the tone at 1 kHz draws a response, logged and scored; at 2 kHz
        // none, stored as not heard; the new client's session keeps both with their log.
        [Fact]
        public void ATrialIsLoggedScoredAndSavedForTheClientSelected()
        {
            var database = new SQLiteDatabase(Path.Combine(m_dir, "vra.db"));
            var test = Open(database);
            var client = database.CreateClient();
            Assert.True(client.Save());
            Assert.True(DatabaseManager.SelectClient(client));

            Assert.True(test.CommandExecuter(Commands.ToggleStartStop));
            test.Frequency = 1000;
            test.Level = 40;
            Assert.True(test.CommandExecuter(Commands.ToggleActualSignal));
            Assert.True(test.IsActualSignalPresented);
            test.LogPointCommand.Execute(VRAResult.Present);
            test.Frequency = 2000;
            test.Level = 50;
            Assert.True(test.CommandExecuter(Commands.ToggleActualSignal));
            Assert.True(test.CommandExecuter(Commands.StoreNotHeard));
            Assert.True(test.CommandExecuter(Commands.ToggleStartStop));
            Assert.False(test.IsVRAStarted);

            // The module's save is the host's SaveSessions.
            Assert.True(DatabaseManager.Save(false));
            database.Disconnect();
            Assert.Equal(ConnectionResult.Success, database.Connect());
            var session = database.Single(c => Equals(c.DatabaseKey, client.DatabaseKey)).Sessions.Single(s => s.ModuleId == ModuleId.VROA);
            var curve = ((VROADataSet)session.Single()).Cast<AudiometryCurveData>().Single();
            Assert.Equal(new[] { (1000, 40, AudStatus.Heard), (2000, 50, AudStatus.NotHeard) }, curve.Select(p => (p.Frequency, (int)p.Level, p.Status)).ToArray());
            Assert.Equal(new[] { VRAResult.Present, VRAResult.Absent }, ((VRALogData)curve.ExtraData).Points.Select(p => p.Result).ToArray());
        }

        // The keys the program ships: Ctrl+S (the VROA map) starts the test, Right and Up move it to the next
        // frequency and level, Esc (every module's) goes back. From the highest level at 4000 Hz (128.8 dB on
        // the inserts) Right wraps to 250 Hz, whose maximum is 120.3 dB: the level comes down to it, and Down
        // lowers it.
        [Fact]
        public void AKeyPressRunsTheCommandTheShippedKeyMapGivesIt()
        {
            var test = Open(new SQLiteDatabase(Path.Combine(m_dir, "keys.db")));
            var keys = m_module.KeyboardHandler;

            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.S, ModifierKeys.Control), false));
            Assert.True(test.IsVRAStarted);
            Assert.Equal((1000, 65), (test.Frequency, test.Level));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Right), false));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Up), false));
            Assert.Equal((2000, 70), (test.Frequency, test.Level));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Right), false));
            for (var level = 70; level < 130; level += 5)
                Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Up), false));
            Assert.Equal((4000, 130), (test.Frequency, test.Level));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Right), false));
            Assert.Equal((250, 120), (test.Frequency, test.Level));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Down), false));
            Assert.Equal((250, 115), (test.Frequency, test.Level));
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.Escape), false));
            m_controller.Verify(c => c.Back());
        }

        // F9, the stop-reward key, shows no reward during a session on the remote display: the reward the
        // playlist has selected is not sent and stays the next one to play.
        [Fact]
        public void TheStopRewardKeyShowsNoReward()
        {
            var test = Open(new SQLiteDatabase(Path.Combine(m_dir, "stop.db")));
            var keys = m_module.KeyboardHandler;
            var playlist = new VRAPlaylist { PlaylistName = "toys" };
            foreach (var name in new[] { "train.mp4", "duck.mp4" })
                playlist.RewardVideos.Add(new RewardVideoDTO { RewardVideoName = name, RewardVideoPath = "/videos/" + name, RewardVideoPathUri = new Uri("file:///videos/" + name) });
            test.VRAPlaylistManager.Playlists.Add(playlist);
            test.VRAPlaylistManager.SelectedPlaylist = playlist;

            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.S, ModifierKeys.Control), false));
            Assert.True(test.IsVRAStarted);
            Assert.True(keys.HandlePreviewKeyDown(new KeyEvent(Key.F9), false));
            Assert.Null(test.LastPlayedReward);
            Assert.Equal("train.mp4", test.VRAPlaylistManager.SelectedReward.RewardVideoName);
        }

        // With the levels locked 20 dB apart, the device turning the level down until the masking level
        // stops at its minimum and up again brings the masking level back to 20 dB below it.
        [Fact]
        public void TheLockedLevelDifferenceOutlastsTheMaskingLevelsMinimum()
        {
            var test = Open(new SQLiteDatabase(Path.Combine(m_dir, "lock.db")), 1 << (int)AudFeature.Masking);
            test.Level = 60;
            test.Level2 = 40;
            test.IsLevelLocked = true;

            test.Audiometer.Channels[0].Level = test.MinLevel;
            Assert.Equal(test.MinLevel2, test.Level2);
            test.Audiometer.Channels[0].Level = 60;
            Assert.Equal(40, test.Level2);
        }

        // The AUX control's noise type is followed after the module was left and opened again: with noise
        // for the whole session chosen during a session, the noise is on.
        [Fact]
        public void TheAuxNoiseTypeIsFollowedAfterTheModuleIsOpenedAgain()
        {
            var test = Open(new SQLiteDatabase(Path.Combine(m_dir, "aux.db")));
            m_module.Deactivate();
            m_module.Activate();

            Assert.True(test.CommandExecuter(Commands.ToggleStartStop));
            test.AuxControlViewModel.NoiseType = AuxNoiseType.All;
            Assert.True(test.AuxControlViewModel.IsNoiseEnabled);
        }
    }
}

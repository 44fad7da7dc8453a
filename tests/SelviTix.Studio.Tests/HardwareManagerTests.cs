/*
 * Tests for `HardwareManager`. It lists devices from the device layer (`CModeSwitch`) and from the
 * sound cards (`CPixAudioDevices`), gives each module a listed device that serves it, and prefers
 * the default saved in `HardwareSettings`. It matches that default by device id, so the default
 * survives unplugging and replugging. Each test plugs fake devices into these static lists and
 * removes them in `finally`, so other tests start without them. Raising a device error on a listed
 * device makes the manager list the devices again, which is how the tests make a newly plugged or
 * unplugged device visible.
 */
using System.Linq;
using System.Text;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Hardware.AWRCHardware;
using Hardware.ONEHardware;
using Hardware.WinHardware;
using Moq;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Services;
using Xunit;

namespace SelviTix.Studio.Tests
{
    public class HardwareManagerTests
    {
        /// <summary>
        /// Registers a device under `id`, with the serial's ASCII bytes placed at offset 26 of its
        /// signature; the first test expects `IProductInfo.Serial` to read it back from there.
        /// </summary>
        private static CModeSwitch.Device Plug(string id, string model, string serial)
        {
            var device = new CModeSwitch.Device(1024) { Model = model };
            Encoding.ASCII.GetBytes(serial).CopyTo(device.Signature, 26);
            CModeSwitch.Plug(id, device);
            return device;
        }

        [Fact]
        public void EachModuleGetsOnlyADeviceThatServesItAndItsDefaultByTheDevicesId()
        {
            Plug("hm-one", "ONE", "ON1");
            // A sound card named "Speakers", listed next to the ONE so the test can show that it
            // serves none of the modules checked.
            CPixAudioDevices.Plug(false, "Speakers", "{0.0.0.00000000}.{hm-card}", @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0887");
            try
            {
                var settings = new HardwareSettings();
                // The manager reads `settings` itself, so defaults set on this object later in the
                // test take effect without a new manager.
                var manager = Manager(settings);

                var one = manager.AvailableDevices.Single(h => h.Id == "hm-one");
                Assert.IsType<ONE>(one.Device);
                Assert.Equal("ON1", one.Device.GetInterface<IProductInfo>().Serial);
                // A sound card appears as a `WinDevice`, named after the card.
                var card = manager.AvailableDevices.Single(h => h.Device is WinDevice);
                Assert.Equal("Speakers", card.Name);

                // The ONE is an audiometer and REM hardware, no HIT device; the sound card serves none of them.
                Assert.Same(one, manager.GetHardware(ModuleId.VROA, true));
                Assert.Same(one, manager.GetHardware(ModuleId.Lsm, true));
                Assert.Null(manager.GetHardware(ModuleId.Hit, true));
                // Only devices handed to a module count as selected.
                Assert.Equal(new[] { one }, manager.SelectedDevices); // the sound card stays free for the VRA AUX

                // A removal report lists the devices again: the AWRC plugged in serves HIT.
                Plug("hm-awrc", "AWRC", "AW1");
                one.Device.InvokeDeviceError(1167, null);
                var awrc = manager.AvailableDevices.Single(h => h.Id == "hm-awrc");
                Assert.IsType<AWRC>(awrc.Device);
                Assert.Same(awrc, manager.GetHardware(ModuleId.Hit, true));

                // The REM default, removed, gives way to a device that serves REM; plugged in again, it is found by its id.
                settings.DefaultRemHardware = awrc;
                // The AWRC is taken off the device layer before the relist, so the relist drops
                // it.
                CModeSwitch.Unplug("hm-awrc");
                awrc.Device.InvokeDeviceError(1167, null);
                Assert.DoesNotContain(awrc, manager.AvailableDevices);
                // With its REM default gone, REM falls back to the ONE.
                Assert.Same(one, manager.GetHardware(ModuleId.Rem, true));
                Plug("hm-awrc", "AWRC", "AW1");
                one.Device.InvokeDeviceError(1167, null);
                var replugged = manager.AvailableDevices.Single(h => h.Id == "hm-awrc");
                // A replugged device comes back as a new hardware object, but the default still
                // selects it because the match is by id.
                Assert.NotSame(awrc, replugged);
                Assert.Same(replugged, manager.GetHardware(ModuleId.Rem, true));

                // A default that doesn't serve its module gives way to one that does.
                settings.DefaultHitHardware = one;
                Assert.Same(replugged, manager.GetHardware(ModuleId.Hit, true));
            }
            finally
            {
                CModeSwitch.Unplug("hm-awrc");
                CModeSwitch.Unplug("hm-one");
                CPixAudioDevices.Unplug(@"HDAUDIO\FUNC_01&VEN_10EC&DEV_0887");
            }
        }

        /// <summary>
        /// Builds a manager over a mocked configuration whose settings manager returns the given
        /// `HardwareSettings` instance, so the test and the manager share that object.
        /// </summary>
        private static Hardware.HardwareManager.HardwareManager Manager(HardwareSettings settings)
        {
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.GetSetting<HardwareSettings>()).Returns(settings);
            var configuration = new Mock<IConfiguration>();
            configuration.SetupGet(c => c.SettingsManager).Returns(settingsManager.Object);
            return new Hardware.HardwareManager.HardwareManager(configuration.Object);
        }

        [Fact]
        public void ADefaultUnpluggedAtTheStartIsKeptAndUsedWhenItsDeviceIsBack()
        {
            Plug("hd-one", "ONE", "ON2");
            try
            {
                var settings = new HardwareSettings();
                var manager = Manager(settings);
                // Registered as the `IHardwareManager` service only for this test; `finally`
                // removes it.
                SeldavexServiceProvider.Register<IHardwareManager>(manager);
                var one = manager.AvailableDevices.Single(h => h.Id == "hd-one");

                // The saved REM default, an AWRC, is unplugged at this start; closing saves it as it was.
                var converters = new JsonSerializerSettings { Converters = settings.Converters };
                // Json.NET accepts the single-quoted JSON and, with the settings' own converters,
                // loads a REM default given only by the id of a device that is not plugged in.
                JsonConvert.PopulateObject("{ 'DefaultHardware': { 'Rem': 'hd-awrc' } }", settings, converters);
                // While the saved default is missing, REM falls back to the ONE.
                Assert.Same(one, manager.GetHardware(ModuleId.Rem, true));
                // Serializing the defaults still writes the missing device's id, so the saved
                // choice is not lost.
                Assert.Contains("\"Rem\":\"hd-awrc\"", JsonConvert.SerializeObject(settings.DefaultHardware, converters));

                Plug("hd-awrc", "AWRC", "AW2");
                one.Device.InvokeDeviceError(1167, null);
                // After the relist, the AWRC with the saved id becomes the REM device.
                Assert.Same(manager.AvailableDevices.Single(h => h.Id == "hd-awrc"), manager.GetHardware(ModuleId.Rem, true));
            }
            finally
            {
                SeldavexServiceProvider.UnRegister<IHardwareManager>();
                CModeSwitch.Unplug("hd-awrc");
                CModeSwitch.Unplug("hd-one");
            }
        }

        [Fact]
        public void ADeviceWhoseSoundCardWasListedFirstGetsItsDriverWhenTheDeviceLayerListsIt()
        {
            Plug("hk-awrc", "AWRC", "AW3");
            // The sound card is given the same id, hk-one, as the ONE plugged in later, so both
            // layers describe one device.
            CPixAudioDevices.Plug(false, "ONE", "{0.0.0.00000000}.{hk-one}", "hk-one");
            try
            {
                var manager = Manager(new HardwareSettings());
                // Before the device layer knows the id, the entry has only the sound card driver.
                Assert.IsType<WinDevice>(manager.AvailableDevices.Single(h => h.Id == "hk-one").Device);

                Plug("hk-one", "ONE", "ON3");
                manager.AvailableDevices.Single(h => h.Id == "hk-awrc").Device.InvokeDeviceError(1167, null);
                // After the relist the same id gets the ONE driver in place of the `WinDevice`.
                Assert.IsType<ONE>(manager.AvailableDevices.Single(h => h.Id == "hk-one").Device);
            }
            finally
            {
                CModeSwitch.Unplug("hk-awrc");
                CModeSwitch.Unplug("hk-one");
                CPixAudioDevices.Unplug("hk-one");
            }
        }

        // The AWRC is an audiometer by its products, but a REM/HIT box: its outputs hold no
        // transducer, so AUD gets the ONE plugged in beside it.
        [Fact]
        public void AudGetsOnlyADeviceWithATransducerOutput()
        {
            Plug("hm-aud-awrc", "AWRC", "AW2");
            try
            {
                // The configuration mock sets up no `SettingsManager`; this test needs no saved
                // defaults.
                var manager = new Hardware.HardwareManager.HardwareManager(new Mock<IConfiguration>().Object);
                var awrc = manager.AvailableDevices.Single(h => h.Id == "hm-aud-awrc");
                // With only the AWRC listed, AUD gets no device.
                Assert.Null(manager.GetHardware(ModuleId.Aud, true));

                Plug("hm-aud-one", "ONE", "ON2");
                awrc.Device.InvokeDeviceError(1167, null);
                Assert.Same(manager.AvailableDevices.Single(h => h.Id == "hm-aud-one"), manager.GetHardware(ModuleId.Aud, true));
            }
            finally
            {
                CModeSwitch.Unplug("hm-aud-awrc");
                CModeSwitch.Unplug("hm-aud-one");
            }
        }
    }
}

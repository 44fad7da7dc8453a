using System.Linq;
using System.Text;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Hardware.AWRCHardware;
using Hardware.ONEHardware;
using Moq;
using Xunit;

namespace SelviTix.Studio.Tests
{
    public class HardwareManagerTests
    {
        private static CModeSwitch.Device Plug(string id, string model, string serial)
        {
            var device = new CModeSwitch.Device(1024) { Model = model };
            Encoding.ASCII.GetBytes(serial).CopyTo(device.Signature, 26);
            CModeSwitch.Plug(id, device);
            return device;
        }

        [Fact]
        public void PluggedDevicesAreFoundWithTheirDriverAndHandedToTheModules()
        {
            Plug("hm-awrc", "AWRC", "AW1");
            Plug("hm-one", "ONE", "ON1");
            try
            {
                var settings = new HardwareSettings();
                var settingsManager = new Mock<ISettingsManager>();
                settingsManager.Setup(s => s.GetSetting<HardwareSettings>()).Returns(settings);
                var configuration = new Mock<IConfiguration>();
                configuration.SetupGet(c => c.SettingsManager).Returns(settingsManager.Object);
                var manager = new Hardware.HardwareManager.HardwareManager(configuration.Object);

                var awrc = manager.AvailableDevices.Single(h => h.Id == "hm-awrc");
                var one = manager.AvailableDevices.Single(h => h.Id == "hm-one");
                Assert.IsType<AWRC>(awrc.Device);
                Assert.IsType<ONE>(one.Device);
                Assert.Equal("ON1", one.Device.GetInterface<IProductInfo>().Serial);

                // The REM module gets the settings' default device; without one, any device found.
                settings.DefaultRemHardware = one;
                Assert.Same(one, manager.GetHardware(ModuleId.Rem, true));
                settings.DefaultRemHardware = null;
                Assert.NotNull(manager.GetHardware(ModuleId.Rem, true));

                // A removed device reports it and is dropped.
                CModeSwitch.Unplug("hm-one");
                one.Device.InvokeDeviceError(1167, null);
                Assert.DoesNotContain(one, manager.AvailableDevices);
                Assert.Contains(awrc, manager.AvailableDevices);
            }
            finally
            {
                CModeSwitch.Unplug("hm-awrc");
                CModeSwitch.Unplug("hm-one");
            }
        }
    }
}

/*
 * Runs the AWRC driver against simulated devices registered with CModeSwitch.Plug under a name
 * that AwrcHardware then opens. Each test fills the simulated signature or product data bytes and
 * builds the driver. Where it sets the hardware's Device, it points it back at the driver. It then
 * reads the driver's interfaces or the simulated registers the driver wrote. Calibration and
 * feature data are read from the device's stored bytes, some of them before Open.
 */
using System;
using System.Text;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.AWRCHardware;
using Tests.Shared;
using Xunit;

public class AWRCTests
{
    [Fact]
    public void OpenedDeviceGivesItsSerialAndWritesARoutedOutputToItsMixer()
    {
        var device = new CModeSwitch.Device(1024);
        // The serial is taken from the signature at offset 26.
        Encoding.ASCII.GetBytes("AW1234").CopyTo(device.Signature, 26);
        CModeSwitch.Plug("awrc", device);
        var hardware = new AwrcHardware("awrc");
        using (var awrc = new AWRC(hardware))
        {
            // The hardware's Device is pointed back at the driver before Open.
            hardware.Device = awrc;
            Assert.True(awrc.Open(false));
            Assert.Equal("AW1234", awrc.GetInterface<IProductInfo>().Serial);

            awrc.SetRoutingValue(OutputType.Mic | OutputType.Left, InputType.RefMic, 0.0);
            awrc.SetLevel(OutputType.Mic | OutputType.Left, 131.0); // the output's maximum: no damping
            awrc.MuteOutputs(null, false, false);
            // Apply writes the collected routing, level and mute settings, which the register
            // checks below read.
            awrc.Apply();

            Assert.Equal(short.MaxValue, BitConverter.ToInt16(device.Registers[0x34], 6 * 2)); // line 0, reference mic
            Assert.Equal(0, BitConverter.ToInt16(device.Registers[0x34], 7 * 2)); // REM left not routed
            Assert.Equal(1, BitConverter.ToInt16(device.Registers[0x31], 0)); // routing bit of line 0
            Assert.Equal(1, BitConverter.ToInt16(device.Registers[0x30], 0)); // only the envelope with a signal opens
        }
    }

    [Fact]
    public void OpenFailsWithoutAConnectedDevice()
    {
        using (var awrc = new AWRC(new AwrcHardware("awrc-absent")))
        {
            Assert.False(awrc.Open(false));
            // With nothing plugged under that name, Open fails and the device stays closed.
            Assert.False(awrc.IsOpen);
        }
    }

    // The REM module takes the REM calibration before it opens the device (for its microphone and tube dialogs).
    [Fact]
    public void DeviceHandsOutItsRemCalibrationBeforeItOpens_AndItsHitCalibrationOnceOpen()
    {
        var device = new CModeSwitch.Device(1024);
        // Product data holds one probe record per ear, the right one 140 bytes after the left, and
        // each serial sits 16 bytes into its record.
        Encoding.ASCII.GetBytes("PL1").CopyTo(device.ProductData, 16); // left probe record
        Encoding.ASCII.GetBytes("PR2").CopyTo(device.ProductData, 140 + 16); // right probe record
        CModeSwitch.Plug("awrc-rem", device);
        var hardware = new AwrcHardware("awrc-rem");
        using (var awrc = new AWRC(hardware))
        {
            hardware.Device = awrc;
            var calibration = awrc.GetInterface<IRemHitCalibration>();
            Assert.False(awrc.IsOpen);
            Assert.Equal("PL1", calibration.GetDeviceSerial(Earside.Left));
            Assert.Equal("PR2", calibration.GetDeviceSerial(Earside.Right));
            Assert.True(awrc.Open(false));
            // Opening keeps the same REM calibration instance instead of building a new one.
            Assert.Same(calibration, awrc.GetInterface<IRemHitCalibration>());
            Assert.NotNull(awrc.GetInterface<IHitCalibration>()); // the HIT core's calibration
        }
    }

    [Fact]
    public void SavedRemCalibrationIsReadBackWhenTheDeviceOpensAgain()
    {
        // A blank simulated device: the second driver below reads what the first one saved to it.
        CModeSwitch.Plug("awrc-remcal", new CModeSwitch.Device(1024));
        var hardware = new AwrcHardware("awrc-remcal");
        using (var awrc = new AWRC(hardware))
        {
            hardware.Device = awrc;
            awrc.Open(false);
            var calibration = awrc.GetInterface<IRemHitCalibration>();
            calibration.SetCalValue(Earside.Right, RemHitCalibrationType.Reference, -2.3);
            calibration.SetCalValue(Earside.Right, RemHitCalibrationType.Probe, 4.5);
            // What the manual entry dialog sets beside the reference value.
            calibration.SetCalValue(Earside.Right, RemHitCalibrationType.Tube, 1.7);
            calibration.SetSerial(Earside.Right, RemHitCalibrationType.Reference, "REF-77");
            // Only the right ear is saved.
            Assert.True(calibration.Save(Earside.Right));
        }
        using (var awrc = new AWRC(hardware))
        {
            hardware.Device = awrc;
            awrc.Open(false);
            var calibration = awrc.GetInterface<IRemHitCalibration>();
            Assert.Equal(-2.3, calibration.GetCalValue(Earside.Right, RemHitCalibrationType.Reference), 6);
            Assert.Equal(4.5, calibration.GetCalValue(Earside.Right, RemHitCalibrationType.Probe), 6);
            Assert.Equal(1.7, calibration.GetCalValue(Earside.Right, RemHitCalibrationType.Tube), 6);
            Assert.Equal("REF-77", calibration.GetSerial(Earside.Right, RemHitCalibrationType.Reference));
            // The left ear was never saved, so its calibration is not valid.
            Assert.False(calibration.IsValid(Earside.Left));
        }
    }

    [Fact]
    public void FeaturesAreAllowedOnlyByTheSignaturesFeatureAndLicensingBits()
    {
        var device = new CModeSwitch.Device(1024);
        // Each AudFeature sets one bit, 1 << value, in a 32-bit field. Offset 4 holds the feature
        // bits and offset 16 the licensing bits.
        BitConverter.GetBytes(1u << (int)AudFeature.Masking).CopyTo(device.Signature, 4); // features
        BitConverter.GetBytes(1u << (int)AudFeature.Speech).CopyTo(device.Signature, 16); // licensing
        CModeSwitch.Plug("awrc-features", device);
        // The features are read without opening the device.
        using (var awrc = new AWRC(new AwrcHardware("awrc-features")))
        {
            var features = awrc.GetInterface<IFeatureControl>();
            Assert.True(features.IsAllowed(AudFeature.Masking));
            Assert.True(features.IsAllowed(AudFeature.Speech));
            Assert.True(features.IsAllowed(AudFeature.AutoAudiometry)); // the AWRC's preset feature
            // A feature in neither field is reported as denied as well as not allowed.
            Assert.True(features.IsDenied(AudFeature.HighFrequency));
            Assert.False(features.IsAllowed(AudFeature.HighFrequency));
        }
    }
}

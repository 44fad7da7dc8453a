using Cores.CoreEx;
using Modules.VROA.AUXControl;
using Xunit;

public class AuxControlTests
{
    // Without the sound cards of its settings the control activates, plays nothing and can be
    // reactivated; opening its device creates the control that the device serves.
    [Fact]
    public void ActivatesWithoutSoundCards()
    {
        var settings = new VROAAuxControlSettings { OutputDevice = new StreamingDeviceInformation("Aux out") };
        var control = new VROAAuxControl(settings);
        var device = (VROAAuxDevice)control.Device;
        Assert.Null(device.GetInterface<VROAAuxControl>());

        control.Reactivate();
        Assert.True(control.IsActive);
        Assert.False(control.IsAudioActive);
        Assert.False(device.IsConnected);
        Assert.NotNull(device.GetInterface<VROAAuxControl>());

        control.NoiseToMicBalance = 70;
        control.Deactivate();
        Assert.False(control.IsActive);
        Assert.Equal(70, settings.Balance);
    }
}

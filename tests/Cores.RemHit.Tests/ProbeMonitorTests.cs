/*
 * Checks ProbeMonitor against a mocked routed device: the routing, level and Apply calls it makes,
 * and its PropertyChanged notifications.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.RemHit;
using Moq;
using Xunit;

public class ProbeMonitorTests
{
    [Fact]
    public void EnablingRoutesTheProbeToMonitor3AndDisablingClearsIt()
    {
        var device = new Mock<IRoutedHardwareDevice>();
        var monitor = new ProbeMonitor(device.Object);
        var changed = new List<string>();
        monitor.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        monitor.IsEnabled = true;
        device.Verify(d => d.SetRoutingValue(OutputType.AMP_IN, InputType.RF1_2_PORT3, 0));
        device.Verify(d => d.SetRoutingValue(OutputType.S_TO_MON3_TAP, InputType.TO_RX_PRE_AMP, 0));
        device.Verify(d => d.Apply(), Times.Once);

        // Setting the same value again does nothing: there is no second Apply and no notification,
        // so the list holds one entry per real change.
        monitor.IsEnabled = true;
        device.Verify(d => d.Apply(), Times.Once);

        monitor.IsEnabled = false;
        device.Verify(d => d.ClearRoutingValues(OutputType.AMP_IN));
        device.Verify(d => d.ClearRoutingValues(OutputType.S_TO_MON3_TAP));
        Assert.Equal(new[] { "IsEnabled", "IsEnabled" }, changed);
    }

    [Fact]
    public void LevelGoesToMonitor3AndReadsBack()
    {
        var device = new Mock<IRoutedHardwareDevice>();
        var monitor = new ProbeMonitor(device.Object);

        // The level goes to MON3 and is applied at once.
        monitor.Level = 7;

        device.Verify(d => d.SetLevel(OutputType.MON3, 7));
        device.Verify(d => d.Apply(), Times.Once);
        Assert.Equal(7, monitor.Level);
    }

    [Fact]
    public void DeviceWithoutRoutingIsRefused()
    {
        var device = new Mock<IHardwareDevice>();

        // A device without routing support is rejected in the constructor with a plain Exception.
        Assert.Throws<Exception>(() => new ProbeMonitor(device.Object));
    }
}

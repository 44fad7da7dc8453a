/*
 * Checks ONE against a simulated device that CModeSwitch registers under an id, reading back the
 * device's registers, probe input and Bluetooth module once ONE is open. OpenRouted is the shared
 * setup: plug the device, open it, route Usb1 to the left earphone at its maximum level, unmute
 * and Apply. Without the plug, Open fails, as the last test shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.ONEHardware;
using Xunit;

public class ONETests
{
    private static readonly OutputType EarphoneLeft = OutputType.AC1 | OutputType.Left;

    private static ONE OpenRouted(string id, CModeSwitch.Device device)
    {
        CModeSwitch.Plug(id, device);
        var one = new ONE(new TestHardware(id));
        Assert.True(one.Open(false));
        one.SetRoutingValue(EarphoneLeft, InputType.Usb1, 0.0);
        one.SetLevel(EarphoneLeft, 134.3); // the earphone's maximum: no damping
        one.MuteOutputs(null, false, false);
        one.Apply();
        return one;
    }

    [Fact]
    public void RoutedEarphoneIsWrittenToTheMixerAndSwitchesOnTheBtHeadphones()
    {
        var device = new CModeSwitch.Device(1024);
        using (ONE one = OpenRouted("one", device))
        {
            Assert.Equal(short.MaxValue, BitConverter.ToInt16(device.Registers[0x34], 0)); // line 0, input Usb1
            Assert.Equal(0, BitConverter.ToInt16(device.Registers[0x34], 2)); // Usb2 not routed
            Assert.Equal(0x20, BitConverter.ToInt16(device.Registers[0x31], 0)); // earphone routing bit
            Assert.Equal(0x01, BitConverter.ToInt16(device.Registers[0x33], 0)); // left earphone switch
            Assert.Equal(1, BitConverter.ToInt16(device.Registers[0x30], 0)); // only the envelope with a signal opens
            Assert.Equal(0x50, device.Registers[0x48][0]); // BT headphone playback
        }
    }

    [Fact]
    public void OpenedOneMeasuresTheSpectrumOfWhatItsProbeMicrophonePicksUp()
    {
        // A 1 kHz tone of 1 Pa (94 dB) at the right probe, nothing at the reference.
        var device = new CModeSwitch.Device(1024);
        // Only side 1, input 1 carries a sine of peak √2, whose RMS is 1. Every other channel
        // returns zeros.
        device.Microphones = (side, input, rate, count) => new double[count].Select((_, i) => side == 1 && input == 1 ? Math.Sqrt(2) * Math.Sin(2 * Math.PI * 1000 * i / rate) : 0).ToArray();
        using (ONE one = OpenRouted("one-fft", device))
        {
            var fft = one.GetInterface<IFftControl>();
            // Results are gathered in a blocking collection so the test can wait for the first one
            // with a timeout.
            var measured = new System.Collections.Concurrent.BlockingCollection<(Earside, ProbePoint[])>();
            fft.Measurement[1].NewDataAvailable += (earside, points) => measured.Add((earside, points));
            fft.OctaveDivider = 3;
            Assert.True(fft.Activate());
            fft.Start(Earside.Right);
            // Waits up to 5000 ms, and a false result means no measurement arrived.
            Assert.True(measured.TryTake(out var data, 5000));
            fft.Stop();

            Assert.Equal(Earside.Right, data.Item1);
            // 1 Pa RMS over the 20 µPa reference is 20·log10(50000) ≈ 94 dB, matched to whole
            // decibels.
            Assert.Equal(94, data.Item2.Single(p => p.Frequency == 1000).Output, 0);
            Assert.True(data.Item2.Single(p => p.Frequency == 2000).Output < 40);
        }
    }

    [Fact]
    public void ConnectingBtHeadsetGetsTheRoutingAndEnvelopesAgain()
    {
        var device = new CModeSwitch.Device(1024);
        var headset = new CModeSwitch.BtModule();
        // Page (0, 0) of the module holds the headset's name as a zero-terminated ASCII string.
        headset.Pages[(0, 0)] = Encoding.ASCII.GetBytes("HS1\0");
        device.BtModules[2] = headset;
        using (ONE one = OpenRouted("one-bt", device))
        {
            Assert.False(one.IsBtHeadsetConnected);
            // Clearing the registers first makes the checks below prove that connecting wrote them
            // again, not that they survived from OpenRouted.
            device.Registers.Clear();
            // After this status change, the next poll must report the headset as connected.
            headset.Status = 0x0008;
            one.m_audHeadsetStateMonitor.IsActive = false;
            one.m_audHeadsetStateMonitor.IsActive = true; // polls at once

            Assert.True(one.IsBtHeadsetConnected);
            Assert.Equal(0x20, BitConverter.ToInt16(device.Registers[0x31], 0));
            Assert.Equal(0x01, BitConverter.ToInt16(device.Registers[0x33], 0));
            Assert.Equal(1, BitConverter.ToInt16(device.Registers[0x30], 0));
        }
    }

    [Fact]
    public void OpenFailsWithoutAConnectedDevice()
    {
        using (var one = new ONE(new TestHardware("one-absent")))
        {
            Assert.False(one.Open(false));
            Assert.False(one.IsOpen);
        }
    }

    /// <summary>
    /// A minimal IHardware whose id ties ONE to the device plugged under the same id. The other
    /// members return null or an empty dictionary.
    /// </summary>
    private class TestHardware : IHardware
    {
        public TestHardware(string id) { Id = id; }
        public string Id { get; }
        public string HardwareId => Id;
        public IList<string> HardwareIds => null;
        public IDictionary<string, string> Options { get; } = new Dictionary<string, string>();
        public IHardwareDevice Device => null;
        public string Name => Id;
    }
}

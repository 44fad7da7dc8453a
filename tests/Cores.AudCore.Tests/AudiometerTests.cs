/*
 * Drives a BaseAudiometer over a mocked routed hardware device and checks the calls the mock
 * records. It covers channel levels and routing, shared outputs, muting, tinnitus signals,
 * talk-mode outputs and loopback device choice. xUnit builds a new instance for each test, so
 * every test starts with new mocks and a new audiometer. Output gives transducers a RETSPL of 10
 * dB, so expected device levels sit 10 dB above channel levels. Tests that clear
 * m_device.Invocations before an action check only the calls that action made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCore;
using Moq;
using Xunit;

public class AudiometerTests
{
    /// <summary>
    /// The device maximum of 120 dB set up here is what bounds a channel that has no output
    /// channel: 120 + 1.5 gives the 121.5 clamp below.
    /// </summary>
    private readonly Mock<IRoutedHardwareDevice> m_device = new Mock<IRoutedHardwareDevice>();
    private readonly BaseAudiometer m_audiometer;

    public AudiometerTests()
    {
        m_device.Setup(d => d.Outputs).Returns(new List<OutputType> { OutputType.AC1, OutputType.BC });
        m_device.Setup(d => d.GetMaxLevel(It.IsAny<OutputType>(), It.IsAny<SignalType>(), It.IsAny<int?>())).Returns(120.0);
        var hardware = new Mock<IHardware>();
        hardware.Setup(h => h.HardwareId).Returns("USB\\VID_0D8C&PID_0012");
        hardware.Setup(h => h.Device).Returns(m_device.Object);
        m_audiometer = new BaseAudiometer(hardware.Object, IntPtr.Zero);
    }

    /// <summary>An output channel on a transducer with a RETSPL of 10 dB and a maximum of 100 dB HL.</summary>
    private static IOutputChannel Output(Earside earside, ITransducerCalibration calibration = null)
    {
        var transducer = new Mock<ITransducer>();
        transducer.Setup(t => t.Calibration).Returns(calibration);
        transducer.Setup(t => t.GetRETSPL(It.IsAny<SignalType>(), It.IsAny<int>(), true)).Returns(10.0);
        transducer.Setup(t => t.GetMaxLevel(It.IsAny<SignalType>(), It.IsAny<int>(), It.IsAny<AudioMode>(), null)).Returns(100.0);
        transducer.Setup(t => t.Frequencies).Returns(new List<int> { 250, 1000, 4000 });
        var output = new Mock<IOutputChannel>();
        output.Setup(o => o.OutputType).Returns(OutputType.AC1);
        output.Setup(o => o.Earside).Returns(earside);
        output.Setup(o => o.Transducer).Returns(transducer.Object);
        return output.Object;
    }

    /// <summary>
    /// Polls for up to timeout milliseconds for a recorded MuteOutputs call with a null output list
    /// and false as its second argument. SpinUntil returns false if none came, and the 2000 ms
    /// check relies on that to show the mute held.
    /// </summary>
    private bool Unmuted(int timeout = 10000) => SpinWait.SpinUntil(() => m_device.Invocations.Any(i => i.Method.Name == "MuteOutputs" && i.Arguments[0] == null && !(bool)i.Arguments[1]), timeout);

    /// <summary>Waits until the device is called no more: the unmutes that level updates scheduled have run.</summary>
    private void Settle()
    {
        int count;
        do
        {
            count = m_device.Invocations.Count;
            // Two counts taken 300 ms apart must match to end the loop; a count that grew means
            // scheduled work is still calling the device.
            Thread.Sleep(300);
        } while (count != m_device.Invocations.Count);
    }

    [Fact]
    public void LevelGoesToTheRoutedOutputWithTheTransducerOffsetWithinTheMaximum()
    {
        m_audiometer.Activate();
        var channel = m_audiometer.Channels[0];
        // Assigning the output routes AC1Left from Usb1 at 0.0, and MaxLevel takes the
        // transducer's 100 dB rather than the device's 120.
        channel.OutputChannel = Output(Earside.Left);

        m_device.Verify(d => d.SetRoutingValue(OutputType.AC1Left, InputType.Usb1, 0.0));
        Assert.Equal(100.0, channel.MaxLevel);

        channel.Level = 40;
        // 40 dB HL plus the RETSPL of 10 gives 50 on the device.
        m_device.Verify(d => d.SetLevel(OutputType.AC1Left, 50.0));

        // The level may go 1.5 dB over the maximum, but the output gets the maximum.
        channel.Level = 105;
        Assert.Equal(101.5, channel.Level);
        // 105 is held at 100 + 1.5 = 101.5, and the device gets 100 + 10 = 110.
        m_device.Verify(d => d.SetLevel(OutputType.AC1Left, 110.0));
    }

    [Fact]
    public void TheLouderChannelSetsASharedOutputAndTheOtherTakesTheDifference()
    {
        m_audiometer.Activate();
        var output = Output(Earside.Left);
        // While updates are suspended, the assignments send nothing; ResumeUpdate(true) then works
        // out the shared output in one pass.
        m_audiometer.SuspendUpdate();
        m_audiometer.Channels[0].OutputChannel = output;
        m_audiometer.Channels[1].OutputChannel = output;
        m_audiometer.Channels[0].Level = 60;
        m_audiometer.Channels[1].Level = 40;
        // Clearing here leaves only ResumeUpdate's calls, so the Times.Never and Times.Once checks
        // count just those.
        m_device.Invocations.Clear();
        m_audiometer.ResumeUpdate(true);

        // The louder channel sets the output at 60 + 10 = 70, and the quieter one gets an offset
        // of 40 - 60 = -20 instead of a device level of its own.
        m_device.Verify(d => d.SetLevel(OutputType.AC1Left, 70.0));
        m_device.Verify(d => d.SetLevel(It.IsAny<OutputType>(), It.Is<double>(l => l != 70.0)), Times.Never);
        m_device.Verify(d => d.Apply(), Times.Once);
        Assert.Equal(0.0, ((SignalChannel)m_audiometer.Channels[0]).m_levelOffset);
        Assert.Equal(-20.0, ((SignalChannel)m_audiometer.Channels[1]).m_levelOffset);
    }

    [Fact]
    public void CallersMuteHoldsThroughASignalSwitchAndIsLiftedAfterTheLevelsSettle()
    {
        m_audiometer.Activate();
        m_audiometer.Channels[0].OutputChannel = Output(Earside.Both);
        // Unmuted waits for the unmute that the output assignment schedules, and Settle lets the
        // rest run, so later checks see only the signal switch's calls.
        Assert.True(Unmuted());
        Settle();

        m_audiometer.MuteOutputs(true);
        m_device.Invocations.Clear();
        m_audiometer.Channels[0].SignalType = SignalType.Warble;
        m_device.Verify(d => d.MuteOutputs(It.IsAny<IList<OutputType>>(), true, true));
        Assert.False(Unmuted(2000));

        m_audiometer.MuteOutputs(false);
        Assert.True(Unmuted());
    }

    [Fact]
    public void ChannelClampsItsLevelAndPresentsOnlyOnAnActiveAudiometer()
    {
        var channel = m_audiometer.Channels[0];
        // With no Activate and no output channel, 200 is held at 121.5 and -50 at -10.
        channel.Level = 200;
        Assert.Equal(121.5, channel.Level);
        channel.Level = -50;
        Assert.Equal(-10.0, channel.Level);

        // On an inactive audiometer the presentation request is refused and reads back false.
        channel.IsSignalPresented = true;
        Assert.False(channel.IsSignalPresented);
        m_audiometer.Activate();
        channel.IsSignalPresented = true;
        Assert.True(channel.IsSignalPresented && channel.IsSoundAudible);

        // Input channel 2 takes both sources: its gain goes to both slots; a signal change resets it.
        channel.InputChannel = 2;
        channel.InputGain = 6;
        Assert.Equal(new[] { 6.0, 6.0 }, channel.InputGains);
        channel.SignalType = SignalType.NarrowBand;
        Assert.Equal(new[] { 0.0, 0.0 }, channel.InputGains);
    }

    [Fact]
    public void TinnitusChannelTakesTheLoudestSignalAndEachSignalItsDistance()
    {
        m_audiometer.Activate();
        m_audiometer.Channels[0].OutputChannel = Output(Earside.Both);
        var tinnitus = m_audiometer.ActivateTinnitusControl(true, false);
        Assert.Equal(AudioMode.Tinnitus, m_audiometer.AudioMode);

        var quiet = tinnitus.CreateSignal();
        var loud = tinnitus.CreateSignal();
        tinnitus.Signals.Add(quiet);
        tinnitus.Signals.Add(loud);
        quiet.SetLevel(Earside.Left, 40);
        loud.SetLevel(Earside.Left, 55);

        // The channel takes the loudest left level, 55, and each signal's offset is its distance
        // from it: 40 - 55 = -15 and 55 - 55 = 0.
        Assert.Equal(55.0, m_audiometer.Channels[0].Level);
        Assert.Equal(-15.0, ((TinnitusSignal)quiet).GetExternalLevelOffset(Earside.Left));
        Assert.Equal(0.0, ((TinnitusSignal)loud).GetExternalLevelOffset(Earside.Left));

        // Both sides take one level; the maximum keeps 14 dB of headroom below the channel's.
        loud.SetLevel(Earside.Both, 95);
        // The transducer maximum of 100 less 14 gives 86.
        Assert.Equal(86.0, loud.GetMaxLevel(Earside.Left));

        // Turning tinnitus control off returns null, restores HL and empties the signal list.
        Assert.Null(m_audiometer.ActivateTinnitusControl(false, false));
        Assert.Equal(AudioMode.HL, m_audiometer.AudioMode);
        Assert.Empty(tinnitus.Signals);
    }

    [Fact]
    public void TinnitusOffsetOfTheRightEarIsTakenFromTheRightEarAlone()
    {
        // The left ear's calibration adds 20 dB, the right ear's nothing.
        var calibration = new Mock<ITransducerCalibration>();
        calibration.Setup(c => c.TryGetLevel(Earside.Left, It.IsAny<SignalType>(), It.IsAny<int>())).Returns(20.0);
        m_audiometer.Activate();
        m_audiometer.Channels[0].OutputChannel = Output(Earside.Both, calibration.Object);
        var tinnitus = m_audiometer.ActivateTinnitusControl(true, false);

        var signal = tinnitus.CreateSignal();
        tinnitus.Signals.Add(signal);
        signal.SetLevel(Earside.Right, 40);

        // Channel 1 carries the right level of 40 unchanged, without the left calibration's 20 dB.
        Assert.Equal(40.0, m_audiometer.Channels[1].Level);
    }

    [Fact]
    public void TalkModeOffersTheOutputsBesideTheTransducers()
    {
        m_device.Setup(d => d.Outputs).Returns(new List<OutputType> { OutputType.AC1, OutputType.MonitorHeadset });
        m_audiometer.Activate();
        // Outside talk mode, MonitorHeadset is not offered even though the device lists it.
        Assert.Equal(new[] { OutputType.AC1 }, m_audiometer.Outputs);

        m_audiometer.Mode = AudiometerMode.Talk;
        Assert.Equal(new[] { OutputType.AC1, OutputType.MonitorHeadset }, m_audiometer.Outputs);
    }

    [Fact]
    public void LoopbackDropsTheAudiometersOwnDevice()
    {
        m_device.Setup(d => d.Capabilities).Returns(HardwareCaps.Loopback);
        var loopback = m_audiometer.LoopbackControl;
        // Own's HardwareId begins with the HardwareId set up in the constructor; Other's does not.
        var own = new Cores.CoreEx.StreamingDeviceInformation("Own") { HardwareId = "USB\\VID_0D8C&PID_0012&MI_01" };
        var other = new Cores.CoreEx.StreamingDeviceInformation("Other") { HardwareId = "USB\\VID_1234&PID_0001" };

        loopback.Device = own;
        loopback.IsActive = true;
        // Once set and activated, the device sharing the audiometer's id reads back null, while a
        // different device is kept.
        Assert.Null(loopback.Device);

        loopback.Device = other;
        Assert.Same(other, loopback.Device);
    }
}

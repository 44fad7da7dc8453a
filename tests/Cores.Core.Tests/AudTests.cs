/*
 * Drives an Audiometer built on a mocked routed device and checks the device calls its channels
 * make. The constructor wires a single AC1 output whose device maximum is 120, and a mocked
 * transducer with a reference level of 10 and a maximum of 100. A channel level L should therefore
 * reach the device as L + 10. Each test activates the audiometer, then sets a channel's output,
 * frequency and level. The talk-forward test then checks that the channel gets its settings back.
 */
using System;
using System.Collections.Generic;
using Common.Config.TestSettings.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.Aud;
using Moq;
using Xunit;

public class AudTests
{
    /// <summary>
    /// Moq sets ref arguments only through a callback of a matching delegate type, so this
    /// signature mirrors GetInputGainRange and lets the talk-forward test write the minimum and
    /// maximum gain.
    /// </summary>
    private delegate bool GainRange(InputType inputType, ref double min, ref double max);

    private readonly Mock<IRoutedHardwareDevice> m_device = new Mock<IRoutedHardwareDevice>();
    private readonly Audiometer m_audiometer;
    private readonly ITransducer m_transducer;

    public AudTests()
    {
        m_device.Setup(d => d.Outputs).Returns(new List<OutputType> { OutputType.AC1 });
        m_device.Setup(d => d.GetMaxLevel(It.IsAny<OutputType>(), It.IsAny<SignalType>(), It.IsAny<int?>())).Returns(120.0);
        var hardware = new Mock<IHardware>();
        hardware.Setup(h => h.Device).Returns(m_device.Object);
        m_audiometer = new Audiometer(hardware.Object, IntPtr.Zero);
        // A transducer with a RETSPL of 10 dB and a maximum of 100 dB HL.
        var transducer = new Mock<ITransducer>();
        transducer.Setup(t => t.GetRETSPL(It.IsAny<SignalType>(), It.IsAny<int>(), true)).Returns(10.0);
        transducer.Setup(t => t.GetMaxLevel(It.IsAny<SignalType>(), It.IsAny<int>(), It.IsAny<AudioMode>(), null)).Returns(100.0);
        m_transducer = transducer.Object;
    }

    [Fact]
    public void AudiometerOpensTheDeviceAndPresentsAToneOnAnOutputChannel()
    {
        m_audiometer.Activate(false);
        m_device.Verify(d => d.Open(false));

        var channel = m_audiometer.Channels[0];
        channel.OutputChannel = new OutputChannel(OutputType.AC1, m_transducer, Earside.Left);
        channel.Level = 40;
        channel.IsSignalPresented = true;
        // The left side of AC1 is routed from Usb1 at 0, and a channel level of 40 plus the
        // transducer's reference of 10 gives 50 at the device.
        m_device.Verify(d => d.SetRoutingValue(OutputType.AC1Left, InputType.Usb1, 0.0));
        m_device.Verify(d => d.SetLevel(OutputType.AC1Left, 50.0));
        Assert.True(channel.IsSoundAudible);

        // The same routing again is no change: nothing is rerouted.
        m_device.Invocations.Clear();
        channel.OutputChannel = new OutputChannel(OutputType.AC1, m_transducer, Earside.Left);
        m_device.Verify(d => d.SetRoutingValue(It.IsAny<OutputType>(), It.IsAny<InputType>(), It.IsAny<double>()), Times.Never);
    }

    // The calibration stored for the transducer holds a delta for the right ear at 1 kHz: only the
    // right output is put out that much over the reference level (TDH39: 7 dB).
    [Fact]
    public void ACalibrationDeltaOfAnEarRaisesThatEarsOutputLevel()
    {
        var transducer = new TransducerManager().CreateTransducer("TDH39", TransducerType.AC, TransducerSubType.SupraAural);
        transducer.Calibration = new TransducerCalibration { TransducerId = "TDH39" };
        transducer.Calibration.SetLevel(Earside.Right, SignalType.Tone, 1000, 2.5);
        m_audiometer.Activate(false);
        foreach (var earside in new[] { Earside.Left, Earside.Right })
        {
            var channel = m_audiometer.Channels[earside.Index()];
            channel.OutputChannel = new OutputChannel(OutputType.AC1, transducer, earside);
            channel.Frequency = 1000;
            channel.Level = 40;
        }
        // Left: 40 dB HL plus the 7 dB reference gives 47. Right adds its stored 2.5 dB delta,
        // giving 49.5.
        m_device.Verify(d => d.SetLevel(OutputType.AC1Left, 47.0));
        m_device.Verify(d => d.SetLevel(OutputType.AC1Right, 49.5));
    }

    [Fact]
    public void TalkForwardPutsTheMicrophoneOnTheChannelsWithinItsRangesAndPutsBackTheTone()
    {
        // The mocked microphone input reports a gain range of -10 to 10.
        m_device.Setup(d => d.GetInputGainRange(InputType.Mic1, ref It.Ref<double>.IsAny, ref It.Ref<double>.IsAny))
            .Returns(new GainRange((InputType _, ref double min, ref double max) => { min = -10; max = 10; return true; }));
        m_audiometer.Activate(true);
        var channel = m_audiometer.Channels[0];
        channel.OutputChannel = new OutputChannel(OutputType.AC1, m_transducer, Earside.Left);
        channel.Level = 40;
        var talkForward = new TalkForward(m_audiometer, new MonitorSettings());

        // The range tops out at the transducer's maximum of 100. A level of 130 is clamped to it,
        // and a gain of 30 to the microphone's top of 10.
        Assert.Equal(Tuple.Create(-10.0, 100.0), talkForward.LevelRange);
        talkForward.Level = 130;
        talkForward.InputGain = 30;
        Assert.Equal(100.0, talkForward.Level);
        Assert.Equal(10.0, talkForward.InputGain);

        // Activating switches the audiometer to talk mode and moves the channel onto the
        // microphone at the talk-forward level and gain, presented.
        talkForward.IsActive = true;
        Assert.Equal(AudiometerMode.Talk, m_audiometer.Mode);
        Assert.Equal(SignalType.Microphone, channel.SignalType);
        Assert.Equal(100.0, channel.Level);
        Assert.Equal(10.0, channel.InputGain);
        Assert.True(channel.IsSignalPresented);

        // Deactivating restores normal mode and the channel's earlier tone and level of 40, with
        // the signal no longer presented.
        talkForward.IsActive = false;
        Assert.Equal(AudiometerMode.Normal, m_audiometer.Mode);
        Assert.Equal(SignalType.Tone, channel.SignalType);
        Assert.Equal(40.0, channel.Level);
        Assert.False(channel.IsSignalPresented);
    }
}

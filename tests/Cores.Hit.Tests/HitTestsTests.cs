using System;
using System.Linq;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Hit;
using Tests.Shared;
using Xunit;
using static Tests.Shared.AwrcHardware;

/// <summary>HIT tests on a plugged AWRC whose microphones pick up what its playback makes (see <see cref="AwrcHardware.Plug(string, double, Func{double, double}, Func{double, double})"/>).</summary>
public class HitTestsTests
{
    /// <summary>A HIT control on the hardware, activated; one side: without a dispatcher the data of both would come on two threads at once.</summary>
    private static HitControl Activate(IHardware hardware, HitSettings settings = null)
    {
        var control = new HitControl(settings ?? new HitSettings()) { Hardware = hardware };
        control.Activate();
        control.HitCore.UseMicrophone = Earside.Left;
        return control;
    }

    [Fact]
    public void ToneSweepCalibrationStepsTheToneAndReadsTheGainInItsBand_StoppingAtTheMaxFrequency()
    {
        var settings = new HitSettings();
        settings.MeasurementSettings.OctaveBands = 1;
        // The aid passes the difference of successive samples: a gain of 2 sin(pi f / rate), -16.9, -10.9 and -5 dB at 1, 2 and 4 kHz.
        double last = 0;
        var control = new HitControl(settings) { Hardware = Plug("hit-sweep", 0, f => 0, x => { double y = x - last; last = x; return y; }) };
        var core = control.HitCore;
        core.StartSweepFrequency = 1000;
        Assert.Throws<InvalidOperationException>(() => core.StartSweepCalibration(4000));

        control.Activate();
        core.UseMicrophone = Earside.Left;
        core.Level = 70;
        core.StartSweepCalibration(4000);
        Assert.True(core.IsRunning);
        Assert.Equal(SignalType.Tone, core.TestSignal.SignalType);
        WaitWhile(() => core.IsRunning);

        Assert.False(core.IsRunning);
        Assert.Equal(new[] { 1000, 2000, 4000 }, core.SweepCalibration.Select(p => p.Frequency));
        Assert.Equal(new[] { -16.9, -10.9, -5.0 }, core.SweepCalibration.Select(p => Math.Round(p.Gain, 1)));
    }

    [Fact]
    public void RegulatorErrorEndsTheTestInItsErrorState()
    {
        // The speaker reaches the reference microphone 100 dB down: no level of the output gives 60 dB there.
        var control = Activate(Plug("hit-error", 0, 100));
        var test = control.GetTest<IFrequencyResponseTest>();
        test.Start();
        // The error's state is set once the stop (which shows Stopped) has ended the run.
        WaitWhile(() => test.IsRunning || test.TestState != HitTestState.CannotReachLevel);

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.CannotReachLevel, test.TestState);
        Assert.False(control.HitCore.IsRunning);
    }

    [Fact]
    public void HarmonicDistortionMeasuresEachToneAndRelatesItsHarmonicsToIt()
    {
        // The aid gives 10 dB and a second harmonic 20 dB (10 %) below a 70 dB tone of amplitude A:
        // x + x^2 / (5 A) holds A / 10 at twice the tone's frequency.
        double amplitude = Math.Sqrt(2) * 20e-6 * Math.Pow(10, 70 / 20.0);
        var control = Activate(Plug("hit-thd", 10, f => 0, x => x + x * x / (5 * amplitude)));
        var test = control.GetTest<IHarmonicDistortionTest>();
        test.Frequencies = new[] { 500, 800 };
        test.Start();
        WaitWhile(() => test.IsRunning);

        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.Equal(new[] { 500, 800 }, test.ResultThd.Select(r => r.Frequency));
        Assert.All(test.ResultThd, r => Assert.InRange(r.Thd, 9.5, 10.5));
        Assert.InRange(test.ResultThd[0].Points[0].Output, 79.5, 80.5);
        Assert.InRange(test.ResultThd[0].Points[1].Output, 59.5, 60.5);
        Assert.Equal(70, test.ResultThd[1].Level);
    }

    [Fact]
    public void EquivalentInputNoiseIsTheNoiseWithTheSignalOffLessTheGainAt50dB()
    {
        // The aid gives 25 dB and adds white noise of 40 dB at its input: 20.2 dB in the third octave at 1 kHz.
        var random = new Random(1);
        double noise = Math.Sqrt(3) * 20e-6 * Math.Pow(10, 40 / 20.0);
        var control = Activate(Plug("hit-ein", 25, f => 0, x => x + (2 * random.NextDouble() - 1) * noise));
        control.HearingAid.HfaFrequencies = new[] { 1000 };
        var test = control.GetTest<IEquivalentInputNoiseTest>();
        test.Start();
        WaitWhile(() => test.IsRunning);

        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.InRange(test.ResultHfa50.Value, 24.5, 25.5);
        Assert.InRange(test.ResultEin.Value, 19.5, 21);
    }

    [Fact]
    public void InputOutputWithoutFrequenciesOrAgcFrequenciesMeasures1000HzFrom50To90dB()
    {
        // The aid gives 10 dB; it has no AGC frequency list and the test no frequencies: 1000 Hz is measured.
        var control = Activate(Plug("hit-io", 10));
        var test = control.GetTest<IInputOutputTest>();
        test.Start();
        WaitWhile(() => test.IsRunning);

        Assert.Equal(HitTestState.ResultReady, test.TestState);
        var points = Assert.Single(test.ResultData);
        Assert.Equal(new[] { 50.0, 55, 60, 65, 70, 75, 80, 85, 90 }, points.Select(p => p.Input));
        Assert.All(points, p => Assert.Equal(1000, p.Frequency));
        Assert.All(points, p => Assert.InRange(p.Output - p.Input, 9.5, 10.5));
    }
}

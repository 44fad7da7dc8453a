using System.ComponentModel;
using System.Linq;
using System.Threading;
using Common.Config.TestSettings.Hit;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Cores.Hit;
using Moq;
using Xunit;

public class HitTestsTests
{
    private readonly Mock<IHitCore> m_core = new Mock<IHitCore> { DefaultValue = DefaultValue.Mock };
    private readonly Mock<ILevelRegulator> m_regulator = new Mock<ILevelRegulator>();
    private readonly Mock<ITestSignal> m_signal = new Mock<ITestSignal>();
    private readonly HitControl m_control = new HitControl(new HitSettings());

    public HitTestsTests()
    {
        m_core.Setup(c => c.LevelRegulator).Returns(m_regulator.Object);
        m_core.Setup(c => c.TestSignal).Returns(m_signal.Object);
        m_regulator.Setup(r => r.IsLevelReached).Returns(true);
        m_control.HitCoreInt = m_core.Object;
    }

    [Fact]
    public void AttackReleaseMeasuresTheHoldTimesOfTheAidAfterEachStep()
    {
        // The aid keeps its old gain for 200 ms after the step down (release) and 50 ms after the
        // step up (attack); steady gain is 0 dB at 90 and 15 dB at 55.
        int now = 0, changedAt = 0;
        double input = 90, oldGain = 0;
        m_signal.Setup(s => s.SetOutputGain(It.IsAny<double>(), It.IsAny<Earside>()))
                .Callback<double, Earside>((gain, _) => { oldGain = input == 90 ? 0 : 15; input = 90 + gain; changedAt = now; });
        double Output(int t) => input + (t < changedAt + (input == 55 ? 200 : 50) ? oldGain : input == 90 ? 0 : 15);

        m_control.HearingAid.AgcFrequencies = new[] { 2000 };
        var test = m_control.GetTest<IAttackReleaseTest>();
        test.Start();
        m_core.Raise(c => c.OnRms += null, Earside.Both, 90.0, 90.0);
        for (var packet = 0; packet < 200 && test.IsRunning; packet++)
        {
            var points = Enumerable.Range(0, 5).Select(i => new StreamRmsPoint { Time = now + i * 10, ReferenceRms = 90, ProbeRms = Output(now + i * 10) }).ToArray();
            now += 50;
            m_core.Raise(c => c.OnRmsStreamData += null, Earside.Both, points);
        }

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.ResultReady, test.TestState);
        var result = Assert.Single(test.ResultAttackRelease);
        Assert.Equal(2000, result.Frequency);
        Assert.InRange(result.Release.Time.Value, 190, 200);
        Assert.InRange(result.Attack.Time.Value, 40, 50);
    }

    [Fact]
    public void InputOutputStepsTheLevelAndStoresOnlyRisingInputs()
    {
        double level = 0;
        m_core.SetupSet(c => c.Level = It.IsAny<double>()).Callback<double>(l => level = l);
        var test = m_control.GetTest<IInputOutputTest>();
        test.Frequencies = new[] { 2000 };
        test.Start();
        m_regulator.Setup(r => r.State).Returns(RegulationState.LevelReached);
        m_regulator.Raise(r => r.PropertyChanged += null, new PropertyChangedEventArgs(nameof(ILevelRegulator.State)));

        // The aid gives 20 dB up to 65 dB and compresses 3:1 above; one reading repeats the last input.
        var errors = 0;
        for (var reading = 0; reading < 30 && test.IsRunning; reading++)
        {
            Thread.Sleep(140);
            var stale = level == 70 && errors == 0;
            var input = stale ? 65 : level;
            m_core.Raise(c => c.OnPeakData += null, Earside.Both, new[] { new ProbePoint(2000, input, input <= 65 ? input + 20 : 85 + (input - 65) / 3) });
            if (test.TestState == HitTestState.Error)
            {
                Assert.True(stale);
                errors++;
            }
        }

        Assert.Equal(1, errors);

        var points = Assert.Single(test.ResultData);
        Assert.Equal(new double[] { 50, 55, 60, 65, 70, 75, 80, 85, 90 }, points.Select(p => p.Input));
        Assert.Equal(70, points[0].Output, 3);
        Assert.Equal(93.333, points[8].Output, 3);
    }

    [Fact]
    public void ReferenceGainCyclesTheHfaFrequenciesUntilTheGainReachesTheTarget()
    {
        m_control.HearingAid.HfaFrequencies = new[] { 1000, 1600, 2500 };
        m_control.Ospl90Hfa = 110;
        var test = m_control.GetTest<IReferenceGainTest>();
        test.AutoStop = true;
        test.Start();
        Assert.Equal(33, test.TargetGain);

        foreach (var probe in new[] { 80.0, 80, 83, 90, 95, 94 })
        {
            m_core.Raise(c => c.OnRms += null, Earside.Both, 60.0, probe);
        }

        Assert.False(test.IsRunning);
        Assert.Equal(33, test.Gain);
        m_signal.VerifySet(s => s.Frequency = 2500, Times.Exactly(2));
    }

    /// <summary>
    /// What the coupler hears of a played tone (one measurement late after a step): the tone raised
    /// by the aid's gain at its frequency, and its second harmonic 20 dB down.
    /// </summary>
    private static ProbePoint[] Heard(int tone, double level, System.Func<int, double> gain) =>
        new[] { new ProbePoint(tone, level, level + gain(tone)), new ProbePoint(tone * 2, level - 20, level + gain(tone) - 20) };

    [Fact]
    public void ToneSweepCalibrationStepsTheToneAndReadsTheGainInItsBand_StoppingAtTheMaxFrequency()
    {
        var settings = new HitSettings();
        settings.MeasurementSettings.OctaveBands = 1;
        var core = (IHitCore)new HitControl(settings).HitCore;
        var measurement = new Mock<IMeasurement>();
        var fft = new Mock<IFftControl> { DefaultValue = DefaultValue.Mock };
        fft.Setup(f => f.Measurement).Returns(new[] { measurement.Object });
        var device = new Mock<Common.Interfaces.Hardware.IHardwareDevice>();
        device.Setup(d => d.GetInterface<IFftControl>()).Returns(fft.Object);
        core.Hardware = Mock.Of<Common.Interfaces.Hardware.IHardware>(h => h.Device == device.Object);
        core.StartSweepFrequency = 1000;
        Assert.NotNull(core.LevelRegulator);
        Assert.Throws<System.InvalidOperationException>(() => core.StartSweepCalibration(4000));

        core.Activate();
        core.StartSweepCalibration(4000);
        Assert.True(core.IsRunning);
        Assert.Equal(SignalType.Tone, core.TestSignal.SignalType);
        int heard = core.TestSignal.Frequency;
        for (int i = 0; i < 10 && core.IsRunning; i++)
        {
            int playing = core.TestSignal.Frequency;
            measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Heard(heard, 70, f => f / 1000.0));
            heard = playing;
        }

        Assert.False(core.IsRunning);
        Assert.Equal(new[] { 1000, 2000, 4000 }, core.SweepCalibration.Select(p => p.Frequency));
        Assert.Equal(new[] { 1.0, 2, 4 }, core.SweepCalibration.Select(p => System.Math.Round(p.Gain, 6)));
    }

    [Fact]
    public void FrequencyResponseStepsTheToneOnceTheLevelIsReached_KeepingEachTonesBandWithItsHfaAverage()
    {
        // The frequency response test is what the battery (frequency response, OSPL90, full-on
        // gain) and the coupler fitting tests run, each at its own level.
        m_control.HitSettings.MeasurementSettings.OctaveBands = 1;
        m_control.HitSettings.MeasurementSettings.MaxFrequency = 4000;
        m_control.HitSettings.GeneralHitSettings.ToneSweepStartFrequency = 1000;
        m_control.HearingAid.HfaFrequencies = new[] { 1000, 2000, 4000 };
        double level = 0;
        int tone = 0;
        m_core.SetupSet(c => c.Level = It.IsAny<double>()).Callback<double>(l => level = l);
        m_signal.SetupSet(s => s.Frequency = It.IsAny<int>()).Callback<int>(f => tone = f);
        var test = m_control.GetTest<IFrequencyResponseTest>();
        ProbePoint[] live = null;
        test.LiveDataReady += points => live = points;
        test.Level = 90;
        test.Start();
        Assert.Equal(90, level);
        m_core.Verify(c => c.Start(false, Earside.Both));

        // The aid gives 20 dB at 1 kHz, 25 dB at 2 kHz and 15 dB at 4 kHz; nothing counts before the level is reached.
        double Gain(int frequency) => frequency == 1000 ? 20 : frequency == 2000 ? 25 : 15;
        m_regulator.Setup(r => r.IsLevelReached).Returns(false);
        m_core.Raise(c => c.OnStableData += null, Earside.Left, Heard(tone, 90, _ => 0));
        m_regulator.Setup(r => r.IsLevelReached).Returns(true);
        int heard = tone;
        for (int i = 0; i < 10 && test.IsRunning; i++)
        {
            int playing = tone;
            m_core.Raise(c => c.OnStableData += null, Earside.Left, Heard(heard, 90, Gain));
            heard = playing;
        }

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.Same(live, test.ResultData);
        Assert.Equal(new[] { 1000, 2000, 4000 }, test.ResultData.Select(p => p.Frequency));
        Assert.Equal(new[] { 20.0, 25, 15 }, test.ResultData.Select(p => System.Math.Round(p.Gain, 6)));
        Assert.Equal(110, test.ResultHfa.Value, 6);
        test.GetResult(out var min, out var max);
        Assert.Equal((1000, 4000), (min, max));
    }

    [Fact]
    public void RegulatorErrorEndsTheTestInItsErrorState()
    {
        var test = m_control.GetTest<IFrequencyResponseTest>();
        test.Start();
        m_regulator.Setup(r => r.ErrorState).Returns(RegulationErrorState.CannotReachLevel);
        m_regulator.Raise(r => r.PropertyChanged += null, new PropertyChangedEventArgs(nameof(ILevelRegulator.ErrorState)));
        m_regulator.Setup(r => r.State).Returns(RegulationState.Error);
        m_regulator.Raise(r => r.PropertyChanged += null, new PropertyChangedEventArgs(nameof(ILevelRegulator.State)));

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.CannotReachLevel, test.TestState);
        m_core.Verify(c => c.Stop(Earside.Both));
    }

    /// <summary>The core ends its measurement by itself with these points as its result.</summary>
    private void CoreEnds(params ProbePoint[] points)
    {
        m_core.Setup(c => c.ResultData).Returns(Mock.Of<IRemHitCore.IResult>(r => r.Points == points));
        m_core.Setup(c => c.IsResultReady).Returns(true);
        m_core.Raise(c => c.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IHitCore.IsRunning)));
    }

    [Fact]
    public void HarmonicDistortionMeasuresEachToneAndRelatesItsHarmonicsToIt()
    {
        var test = m_control.GetTest<IHarmonicDistortionTest>();
        test.Frequencies = new[] { 500, 800 };
        test.Start();
        m_signal.VerifySet(s => s.Frequency = 500);

        // 20 and 30 dB below the tone: sqrt(1 % + 0.1 %) of its power.
        CoreEnds(new ProbePoint(500, 70, 90), new ProbePoint(1000, 70, 70), new ProbePoint(1500, 70, 60));
        Assert.True(test.IsRunning);
        m_signal.VerifySet(s => s.Frequency = 800);
        m_core.Verify(c => c.Start(true, Earside.Both), Times.Exactly(2));
        CoreEnds(new ProbePoint(800, 70, 100), new ProbePoint(1600, 70, 60), new ProbePoint(2400, 70, 60));

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.Equal(new[] { 500, 800 }, test.ResultThd.Select(r => r.Frequency));
        Assert.Equal(10.488, test.ResultThd[0].Thd, 3);
        Assert.Equal(new[] { 90.0, 70, 60 }, test.ResultThd[0].Points.Select(p => p.Output));
        Assert.Equal(70, test.ResultThd[1].Level);
    }

    [Fact]
    public void EquivalentInputNoiseIsTheNoiseWithTheSignalOffLessTheGainAt50dB()
    {
        m_control.HearingAid.HfaFrequencies = new[] { 1000, 2000 };
        var test = m_control.GetTest<IEquivalentInputNoiseTest>();
        test.Start();
        m_core.VerifySet(c => c.Level = 50);

        CoreEnds(new ProbePoint(1000, 40, 70), new ProbePoint(2000, 40, 80));
        Assert.True(test.IsRunning);
        m_signal.VerifySet(s => s.SignalType = SignalType.Silent);
        CoreEnds(new ProbePoint(1000, 0, 45), new ProbePoint(2000, 0, 55));

        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.Equal(35, test.ResultHfa50);
        Assert.Equal(50, test.ResultHfa);
        Assert.Equal(15, test.ResultEin);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.Playlists;
using Cores.Core.Rem;
using Cores.Core.RemHit;
using Cores.CoreEx;
using Cores.Hit;
using Hardware.AWRCHardware;
using Moq;
using Seldavex.MvvmTools.Services;
using Tests.Shared;
using Xunit;
using static Tests.Shared.AwrcHardware;

/// <summary>
/// REM and HIT runs on a plugged AWRC whose microphones pick up what its playback makes (see
/// <see cref="Sound"/>): at the reference microphone as the speaker plays it, at the probe raised by
/// the ear's (or aid's) gain.
/// </summary>
public class RemHitMeasurementTests
{
    /// <summary>
    /// Plugs an AWRC whose reference microphone hears the played tone at once, and whose probe hears
    /// the aid's output (the played level plus its gain at the tone's frequency) move to a new level
    /// with the attack or release time constant [ms].
    /// </summary>
    private static IHardware PlugAid(string id, Func<int, double> gain, double attack, double release)
    {
        var hardware = new AwrcHardware(id);
        var device = new CModeSwitch.Device(1024);
        var block = new double[2][][];
        var output = new[] { double.NaN, double.NaN };
        var phase = new double[2];
        device.Microphones = (side, input, rate, count) =>
        {
            if (input == 0)
            {
                var tone = Sound(hardware, side);
                double level = tone?.Level ?? 0;
                block[side] = new[] { new double[count], new double[count] };
                for (int i = 0; i < count; i++)
                {
                    double target = level + gain(tone?.Frequency ?? 0);
                    output[side] = double.IsNaN(output[side]) ? target
                        : target + (output[side] - target) * Math.Exp(-1000.0 / rate / (target > output[side] ? attack : release));
                    double sine = tone == null ? 0 : Math.Sqrt(2) * 20e-6 * Math.Sin(phase[side] += 2 * Math.PI * tone.Value.Frequency / rate);
                    block[side][0][i] = sine * Math.Pow(10, level / 20);
                    block[side][1][i] = sine * Math.Pow(10, output[side] / 20);
                }
            }
            return block[side][input];
        };
        CModeSwitch.Plug(id, device);
        hardware.Device = new AWRC(hardware);
        return hardware;
    }

    /// <summary>Runs the REM core on the left ear with the signal at the level until it ends by itself; its left result.</summary>
    private static ProbePoint[] RunRem(RemCore core, SignalType signal, double level)
    {
        core.TestSignal.SignalType = signal;
        core.Level = level;
        core.Activate();
        core.TestSignal.Activate();
        Assert.True(core.Hardware.Device.IsOpen);
        core.Start(true, Earside.Left);
        WaitWhile(() => core.IsRunning);

        Assert.False(core.IsRunning);
        Assert.Null(core.GetResult(Earside.Right));
        return core.GetResult(Earside.Left).Points;
    }

    private static MeasurementSettings ShortRun => new MeasurementSettings
    {
        OctaveBands = 3, NoiseSettlingPeriod = 0, NoiseMeasuringPeriod = 0.5, SpeechSettlingPeriod = 0, SpeechMeasuringPeriod = 0.5
    };

    [Fact]
    public void ReurPlaysItsDynamicNoiseIsMeasuredFromTheMicrophonesAndEndsByItself()
    {
        var core = new RemCore(2, ShortRun, new GeneralRemSettings(), null) { Hardware = Plug("awrc-reur", 10) };
        Assert.False(core.CanStart);

        var points = RunRem(core, SignalType.Dynamic, 65);

        // 65 dB of speech noise (white to 500 Hz, pink on to 22 kHz) puts 51.8 dB in the third octave at 1 kHz.
        Assert.InRange(points.Single(p => p.Frequency == 1000).Input, 51, 52.5);
        Assert.All(points, p => Assert.InRange(p.Output - p.Input, 9.5, 10.5));
    }

    [Fact]
    public void SpeechSignalPlaysTheTrackOfTheModulesPlaylistNamedAsIt()
    {
        var folder = Path.Combine(Path.GetTempPath(), "awrc-speech-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Speech_In_Quiet.playlist"), "[Tracks]\nspeech.wav\n");
        File.WriteAllBytes(Path.Combine(folder, "speech.wav"), new byte[0]);
        SeldavexServiceProvider.Register<IConfiguration>(Mock.Of<IConfiguration>(c => c.AudioTracksPath == folder));
        try
        {
            var core = new RemCore(2, ShortRun, new GeneralRemSettings(), new PlaylistManager("REM")) { Hardware = Plug("awrc-speech", 10) };

            var points = RunRem(core, SignalType.Speech_In_Quiet, 65);

            // The file plays (white noise here): 65 dB put 45.2 dB in the third octave at 1 kHz.
            Assert.InRange(points.Single(p => p.Frequency == 1000).Input, 44.5, 46);
            Assert.All(points, p => Assert.InRange(p.Output - p.Input, 9.5, 10.5));
        }
        finally
        {
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ReadingTakesTheDevicesMicrophoneCalibrationAndTheStoredTubeResponse()
    {
        // Each tube hears 3 dB above the reference microphone; the tube calibration measures it.
        var hardware = Plug("awrc-calibrated", 3);
        hardware.Device.Open(false);
        hardware.Device.GetInterface<IPlaybackControl>().Level = 70;
        var core = new RemCore(2, ShortRun, new GeneralRemSettings(), null) { Hardware = hardware };
        var tube = core.ProbeResponseCalibrator;
        tube.TargetLevel = 20;
        tube.Activate();
        tube.Start(Earside.Left);
        WaitWhile(() => tube.State == TubeCalibratorState.Calibrating);
        Assert.Equal(TubeCalibratorState.Success, tube.State);
        core.SetProbeResponseCalibration(Earside.Left, tube.LeftCalibration);
        core.ProbeCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.Probe, 6);
        core.ProbeCalibration.SetCalValue(Earside.Left, RemHitCalibrationType.Reference, 1);

        var points = RunRem(core, SignalType.WhiteNoise, 65);

        // 45.2 dB in the third octave at 1 kHz, 1 dB up; the probe 3 dB up at the tube, 6 dB up, 3 dB down.
        Assert.InRange(points.Single(p => p.Frequency == 1000).Input, 45.5, 47);
        Assert.All(points, p => Assert.InRange(p.Output - p.Input, 4.5, 5.5));
    }

    [Fact]
    public void SpeakerCalibrationEqualizesTheSpeakersResponseUntilFlat()
    {
        // The speaker falls 4 dB an octave from 125 Hz and has a dip of 6 dB at 2 kHz.
        double Speaker(double f) => -4 * Math.Log(f / 125, 2) - 6 * Math.Exp(-4 * Math.Pow(Math.Log(f / 2000, 2), 2));
        var core = new RemCore(2, ShortRun, new GeneralRemSettings(), null) { Hardware = Plug("awrc-speaker", 0, Speaker) };
        core.TestSignal.SignalType = SignalType.PinkNoise;
        core.Level = 70;
        // The regulator keeps the reference microphone at the level meanwhile.
        core.LevelRegulator.Mode = LevelRegulatorMode.Regulate;
        core.Activate();
        core.TestSignal.Activate();
        var calibrator = new SpeakerCalibrator(core, SpeakerCalibrator.CalibratorMode.Standard, 125, 8000, 3);
        calibrator.Activate();
        calibrator.Start();
        WaitWhile(() => calibrator.IsCalibrating);

        Assert.Equal(SpeakerCalibrator.CalibratorState.Success, calibrator.State);
        // The equalizer makes up for the speaker: with it the speaker plays alike at every frequency.
        var flat = calibrator.EqualizerPoints.Select(p => p.Gain + Speaker(p.Frequency)).ToArray();
        Assert.InRange(flat.Max() - flat.Min(), 0, 3);
        Assert.Equal(calibrator.EqualizerPoints.Select(p => p.Gain), calibrator.SpeakerCalibration.LeftCalibration.CalibrationPoints.Select(p => p.Gain));
    }

    [Fact]
    public void HitFrequencyResponseStepsTheToneOverTheFrequenciesAndEndsWithTheAidsGainAtEach()
    {
        // Third-octave tones from 500 Hz to 4 kHz; the aid's gain rises 5 dB an octave from 15 dB at 500 Hz.
        var settings = new HitSettings();
        settings.MeasurementSettings.OctaveBands = 3;
        settings.MeasurementSettings.MaxFrequency = 4000;
        settings.GeneralHitSettings.ToneSweepStartFrequency = 500;
        var control = new HitControl(settings);
        double Gain(int frequency) => 15 + 5 * Math.Log(frequency / 500.0, 2);
        control.Hardware = PlugAid("awrc-hit", Gain, 1, 1);
        control.Activate();
        // One side: without a dispatcher the data of both would come on two threads at once.
        control.HitCore.UseMicrophone = Earside.Left;
        var test = control.GetTest<IFrequencyResponseTest>();
        test.Start();
        Assert.True(test.IsRunning);
        WaitWhile(() => test.IsRunning);

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.ResultReady, test.TestState);
        Assert.Equal(new[] { 500, 630, 794, 1000, 1260, 1587, 2000, 2520, 3175, 4000 }, test.ResultData.Select(p => p.Frequency));
        Assert.All(test.ResultData, p => Assert.InRange(p.Input, 59, 61));
        Assert.All(test.ResultData, p => Assert.InRange(p.Gain, Gain(p.Frequency) - 1, Gain(p.Frequency) + 1));
    }

    [Fact]
    public void RegulatorMovesTheSignalUntilTheReferenceReachesTheTarget()
    {
        var core = new RemCore(2, new MeasurementSettings(), new GeneralRemSettings(), null);
        // The speaker reaches the reference microphone 8 dB down.
        core.Hardware = Plug("awrc-regulate", 0, 8);
        core.TestSignal.SignalType = SignalType.WhiteNoise;
        core.Level = 60;
        core.LevelRegulator.TargetLevel = 70;
        core.LevelRegulator.Mode = LevelRegulatorMode.Regulate;
        core.Activate();
        core.TestSignal.Activate();
        core.Start(false, Earside.Left);
        WaitWhile(() => !core.LevelRegulator.IsLevelReached);
        core.Stop();

        Assert.True(core.LevelRegulator.IsLevelReached);
        Assert.InRange(core.TestSignal.Level, 77, 79);
    }

    /// <summary>Runs a HIT test at 2 kHz (the aid's AGC frequency) on an aid as <see cref="PlugAid"/> makes it, until it ends with its result.</summary>
    private static T RunOnAid<T>(string id, double gain, double attack, double release) where T : IHitTest
    {
        var control = new HitControl(new HitSettings());
        control.Hardware = PlugAid(id, _ => gain, attack, release);
        control.Activate();
        control.HearingAid.AgcFrequencies = new[] { 2000 };
        // One side: without a dispatcher the data of both would come on two threads at once.
        control.HitCore.UseMicrophone = Earside.Left;
        var test = control.GetTest<T>();
        test.Start();
        WaitWhile(() => test.IsRunning);

        Assert.False(test.IsRunning);
        Assert.Equal(HitTestState.ResultReady, test.TestState);
        return test;
    }

    [Fact]
    public void AttackReleaseEndsByItselfWithTheTimesOfTheAidsOutput()
    {
        // The aid's output follows a level step with 10 ms (attack) and 40 ms (release) time constants.
        var result = RunOnAid<IAttackReleaseTest>("awrc-attack", 10, 10, 40).ResultAttackRelease.Single();

        Assert.Equal(2000, result.Frequency);
        // Within 3 dB of a 35 dB step: 10 ms * ln(35 / 3) less the first 10 ms * ln(35 / 32).
        Assert.InRange(result.Attack.Time.Value, 18, 30);
        // Within 4 dB: 40 ms * (ln(35 / 4) - ln(35 / 31)).
        Assert.InRange(result.Release.Time.Value, 65, 92);
    }

    [Fact]
    public void InputOutputStepsTheLevelAndEndsByItselfWithItsCurve()
    {
        // Regulated at 70 dB, the regulator is left and the input steps from 50 to 90 dB on the
        // regulated signal; the aid gives 15 dB.
        var curve = RunOnAid<IInputOutputTest>("awrc-io", 15, 5, 5).ResultData.Single();

        Assert.Equal(Enumerable.Range(0, 9).Select(i => 50.0 + 5 * i), curve.Select(p => p.Input));
        Assert.All(curve, p => Assert.InRange(p.Output - p.Input, 14, 16));
    }

    [Fact]
    public void TubeCalibrationGivesTheTubesResponseAndFailsOnABlockedTube()
    {
        // Each tube hears the pink noise 3 dB above the reference microphone.
        var hardware = Plug("awrc-tube", 3);
        hardware.Device.Open(false);
        hardware.Device.GetInterface<IPlaybackControl>().Level = 70;
        var calibrator = new RemCore(2, new MeasurementSettings(), new GeneralRemSettings(), null) { Hardware = hardware }.ProbeResponseCalibrator;
        calibrator.TargetLevel = 20;
        calibrator.Activate();
        calibrator.Start(Earside.Both);
        WaitWhile(() => calibrator.State == TubeCalibratorState.Calibrating);

        Assert.Equal(TubeCalibratorState.Success, calibrator.State);
        Assert.All(calibrator.RightCalibration.Points, p => Assert.InRange(p.Gain, 2.5, 3.5));

        hardware.Device.GetInterface<IPlaybackControl>().Level = 0; // nothing reaches the probes
        calibrator.Start(Earside.Left);
        WaitWhile(() => calibrator.State == TubeCalibratorState.Calibrating);
        Assert.Equal(TubeCalibratorState.Failure, calibrator.State);
        Assert.Equal(Earside.Left, calibrator.InvalidCalibration);
        Assert.Null(calibrator.LeftCalibration);
    }
}

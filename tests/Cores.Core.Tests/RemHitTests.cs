/*
 * Exercises the REM/HIT core and its open-fit and MPO controls against mocked FFT and playback
 * interfaces. Core() builds an activated RemHitCore whose device hands out a mocked FFT control.
 * Tests feed frames by raising NewDataAvailable on the measurement or NewRmsDataAvailable on the
 * RMS stream, and read per-ear results through GetResult. The MPO test instead mocks the core and
 * plays a real TestSignal on a mocked media player.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Cores.Core.Rem;
using Cores.Core.RemHit;
using Moq;
using Xunit;

public class RemHitTests
{
    /// <summary>
    /// Every point gets a fixed input of 65, so tests vary only frequency and output.
    /// </summary>
    private static ProbePoint[] Points(params (int Frequency, double Output)[] points) => points.Select(p => new ProbePoint(p.Frequency, 65, p.Output)).ToArray();

    /// <summary>A core on a device whose FFT pipeline gives the measurement's spectra and the RMS stream's values.</summary>
    private static RemHitCore Core(Mock<IMeasurement> measurement, Mock<IRmsStreamMeasurement> rms = null, double latency = 0)
    {
        // DefaultValue.Mock makes members not set up here return mocks rather than null.
        var fft = new Mock<IFftControl> { DefaultValue = DefaultValue.Mock };
        fft.Setup(f => f.Measurement).Returns(new[] { measurement.Object });
        // Without an RMS mock from the caller a fresh one is used, so the array always holds one
        // entry.
        fft.Setup(f => f.RmsStreamMeasurement).Returns(new[] { (rms ?? new Mock<IRmsStreamMeasurement>()).Object });
        fft.Setup(f => f.Latency).Returns(latency);
        var device = new Mock<IHardwareDevice>();
        device.Setup(d => d.GetInterface<IFftControl>()).Returns(fft.Object);
        var core = new RemHitCore(0, null, null, null) { Hardware = Mock.Of<IHardware>(h => h.Device == device.Object) };
        core.Activate();
        return core;
    }

    // The LSM and percentile tests reset the core while it runs: the results go, the run goes on.
    [Fact]
    public void ResetClearsTheResultsWhileTheMeasurementRuns()
    {
        var measurement = new Mock<IMeasurement>();
        var core = Core(measurement);
        Assert.True(core.Start(out _, false, Earside.Left));
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, 80)));

        // After the reset the frame of 80 is gone, so the next frame of 82 alone makes the result.
        core.Reset();

        Assert.True(core.IsRunning);
        Assert.Null(core.GetResult(Earside.Left));
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, 82)));
        Assert.Equal(82, core.GetResult(Earside.Left).Points.Single().Output);
    }

    [Fact]
    public void ResultIsThePowerMeanOfTheRunsFrames_OrTheirExponentialMeanInDb()
    {
        var measurement = new Mock<IMeasurement>();
        var core = Core(measurement);
        core.Start(out _, false, Earside.Left);
        foreach (var output in new[] { 80.0, 86 })
            measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, output)));
        // Power mean: 10 log10((10^8 + 10^8.6) / 2) = 10 log10(2.49e8) ≈ 83.963 dB, not the 83 of
        // a plain average in dB.
        Assert.Equal(83.963, core.GetResult(Earside.Left).Points.Single().Output, 3);

        core.AveragingMode = AveragingMode.Exponential;
        // Reset drops the power-mode frames, so the exponential mean starts from the next frame.
        core.Reset();
        foreach (var output in new[] { 80.0, 86, 86 })
            measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, output)));
        // Each frame moves the mean halfway in dB: 80, then (80 + 86) / 2 = 83, then (83 + 86) / 2
        // = 84.5.
        Assert.Equal(84.5, core.GetResult(Earside.Left).Points.Single().Output, 6);
    }

    [Fact]
    public void RegulatorWaitsOutThePipelinesLatencyBeforeJudgingARise()
    {
        var rms = new Mock<IRmsStreamMeasurement>();
        var core = Core(new Mock<IMeasurement>(), rms, 300);
        void Reference(double level) => rms.Raise(m => m.NewRmsDataAvailable += null, Earside.Left, new[] { new StreamRmsPoint { ReferenceRms = level } });
        core.LevelRegulator.TargetLevel = 70;
        core.Level = 50;
        core.LevelRegulator.Mode = LevelRegulatorMode.Regulate;
        core.Start(out _, false, Earside.Left);

        Reference(50);
        // The first reading of 50 makes the regulator add the 20 dB missing, putting the signal
        // straight at the target of 70.
        Assert.Equal(70, core.TestSignal.Level);
        // The pipeline still gives the old level for two readings, within its 300 ms.
        Reference(50);
        Reference(50);
        Assert.Equal(RegulationState.Regulating, core.LevelRegulator.State);
        // Sleeping longer than the 300 ms latency lets the next reading count, and 70 then meets
        // the target.
        Thread.Sleep(400);
        Reference(70);

        Assert.Equal(RegulationState.LevelReached, core.LevelRegulator.State);
    }

    // The IMC calibrates the open fit with the aid off; later runs take the reference from that
    // calibration, as the aid's own sound reaches the reference microphone.
    [Fact]
    public void OpenFitCalibrationRunGivesTheInputOfLaterRunsAtTheSignalsLevel()
    {
        var measurement = new Mock<IMeasurement>();
        var core = Core(measurement);
        var openFit = core.OpenFitControl;
        core.Level = 60;
        openFit.IsActive = true;
        // Before any calibration run SetSignalLevel has nothing to work from and returns false.
        Assert.False(openFit.SetSignalLevel());
        core.Start(out _, false, Earside.Left);
        Assert.True(openFit.IsCalibrating);
        // Calibration frame at a level of 60: the reference reads 58, an offset of -2 dB at 1000
        // Hz.
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, new[] { new ProbePoint(1000, 58, 70) });
        core.Stop();
        Assert.False(openFit.IsCalibrating);
        Assert.True(openFit.IsEarsideCalibrated(Earside.Left));
        Assert.False(openFit.IsEarsideCalibrated(Earside.Right));

        core.LevelRegulator.TargetLevel = 70;
        Assert.True(openFit.SetSignalLevel());
        Assert.Equal(70, core.TestSignal.Level);
        core.Start(out _, false, Earside.Left);
        Assert.False(openFit.IsCalibrating);
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, new[] { new ProbePoint(1000, 75, 90) });

        // The measured input of 75 is replaced by the signal level corrected by the calibration,
        // 70 - 2 = 68, while the output of 90 is kept.
        Assert.Equal(new ProbePoint(1000, 68, 90), core.GetResult(Earside.Left).Points.Single());
    }

    // The MPO test runs the core once: the control counts the plays of the MPO signal's file (the
    // signal plays it again while on) and keeps the highest output per frequency; the core
    // stopping first ends it without a result.
    [Fact]
    public void MpoKeepsTheHighestOutputOverTheSignalsPlays_EndsUnfinishedWhenTheCoreStops()
    {
        var player = new Mock<IMediaPlayer>();
        var playback = new Mock<IPlaybackControl>();
        playback.Setup(p => p.WavePlayer).Returns(player.Object);
        var device = new Mock<IRoutedHardwareDevice>();
        device.Setup(d => d.GetInterface<IPlaybackControl>()).Returns(playback.Object);
        var signal = new TestSignal(null) { Hardware = Mock.Of<IHardware>(h => h.Device == device.Object), SignalType = SignalType.IstsMpo };
        signal.Playlists[SignalType.IstsMpo] = Mock.Of<IPlaylist>(l => l.AudioTracks == new[] { Mock.Of<IAudioTrack>(t => t.FileName == "mpo.wav") });
        signal.Activate();
        signal.IsPlaying = true;
        var core = new Mock<IRemHitCore> { DefaultValue = DefaultValue.Mock };
        core.Setup(c => c.TestSignal).Returns(signal);
        var mpo = new MpoControl(core.Object);
        bool? finished = null;
        mpo.Finished += completed => finished = completed;
        // A change of the player's IsPlaying is how the end of one play of the file is signalled.
        void FileEnds() => player.Raise(p => p.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IMediaPlayer.IsPlaying)));

        mpo.Start(2);
        core.Raise(c => c.OnStableData += null, Earside.Left, Points((1000, 100), (2000, 85)));
        FileEnds();
        core.Raise(c => c.OnStableData += null, Earside.Left, Points((1000, 95), (2000, 90)));
        Assert.Null(finished);
        player.Verify(p => p.Play(), Times.Exactly(2));
        FileEnds();

        Assert.True(finished);
        // The highest output per frequency over both plays: max(100, 95) = 100 at 1 kHz and
        // max(85, 90) = 90 at 2 kHz.
        Assert.Equal(new[] { 100.0, 90 }, mpo.MakeMpo(Earside.Left).Select(p => p.Output));
        // MpoControl never starts the core itself; it only listens to the core's data.
        core.Verify(c => c.Start(out It.Ref<System.Exception>.IsAny, It.IsAny<bool>(), It.IsAny<Earside>()), Times.Never);

        mpo.Start(2);
        // The core's running state changing mid-run ends the MPO with false and discards the
        // collected data.
        core.Raise(c => c.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IRemHitCore.IsRunning)));
        Assert.False(finished);
        Assert.False(mpo.IsDataAvailable);
    }
}

using System.ComponentModel;
using System.Linq;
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
    private static ProbePoint[] Points(params (int Frequency, double Output)[] points) => points.Select(p => new ProbePoint(p.Frequency, 65, p.Output)).ToArray();

    // The LSM and percentile tests reset the core while it runs: the results go, the run goes on.
    [Fact]
    public void ResetClearsTheResultsWhileTheMeasurementRuns()
    {
        var measurement = new Mock<IMeasurement>();
        var fft = new Mock<IFftControl> { DefaultValue = DefaultValue.Mock };
        fft.Setup(f => f.Measurement).Returns(new[] { measurement.Object });
        var device = new Mock<IHardwareDevice>();
        device.Setup(d => d.GetInterface<IFftControl>()).Returns(fft.Object);
        var core = new RemHitCore(0, null, null, null) { Hardware = Mock.Of<IHardware>(h => h.Device == device.Object) };
        core.Activate();
        Assert.True(core.Start(out _, false, Earside.Left));
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, 80)));

        core.Reset();

        Assert.True(core.IsRunning);
        Assert.Null(core.GetResult(Earside.Left));
        measurement.Raise(m => m.NewDataAvailable += null, Earside.Left, Points((1000, 82)));
        Assert.Equal(82, core.GetResult(Earside.Left).Points.Single().Output);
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
        void FileEnds() => player.Raise(p => p.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IMediaPlayer.IsPlaying)));

        mpo.Start(2);
        core.Raise(c => c.OnStableData += null, Earside.Left, Points((1000, 100), (2000, 85)));
        FileEnds();
        core.Raise(c => c.OnStableData += null, Earside.Left, Points((1000, 95), (2000, 90)));
        Assert.Null(finished);
        player.Verify(p => p.Play(), Times.Exactly(2));
        FileEnds();

        Assert.True(finished);
        Assert.Equal(new[] { 100.0, 90 }, mpo.MakeMpo(Earside.Left).Select(p => p.Output));
        core.Verify(c => c.Start(out It.Ref<System.Exception>.IsAny, It.IsAny<bool>(), It.IsAny<Earside>()), Times.Never);

        mpo.Start(2);
        core.Raise(c => c.PropertyChanged += null, new PropertyChangedEventArgs(nameof(IRemHitCore.IsRunning)));
        Assert.False(finished);
        Assert.False(mpo.IsDataAvailable);
    }
}

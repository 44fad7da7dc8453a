using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.VROA;
using Common.Interfaces.Enums;
using Modules.VROAModule.Base;
using Modules.VROAModule.ViewModels;
using Xunit;

namespace Modules.VROAModule.Tests
{
    /// <summary>
    /// One trial of the traditional VRA test, through the pieces its view model calls in the order it calls
    /// them: LogPoint (TraditionalVRATestViewModel.cs:718) logs the response on the ear's curve and scores it
    /// (StorePoint, BaseVRARewardTestViewModel.cs:1162), the log window adds it, the reward is the selected
    /// playlist's (PlayReward), the session's data set is stored and read back. The view model itself can't
    /// be built under Mono: its module's view model takes its help icon from the running WPF application
    /// (007 BaseModuleViewModel.cs:109), and its reward goes through that application's dispatcher
    /// (BaseVRARewardTestViewModel.cs:845).
    /// </summary>
    public class VraTrialTests
    {
        [Fact]
        public void AResponseIsLoggedScoredRewardedAndItsLogReadBackFromTheStoredSession()
        {
            var controller = TraditionalVraTests.Controller();
            var dataSet = new VROADataSet(TestId.TraditionalVRA);
            var session = new SimpleSession(ModuleId.VROA, Earside.Left);
            session.Add(dataSet);
            var window = new VRALoggingViewModel(controller.Object) { DataSet = dataSet };

            // LogPointCommand (Present) at the channel's 1 kHz, 40 dB on the left insert earphone.
            var point = new LoggingPointViewModel(Earside.Left, TransducerType.AC, 1000, 40, VRAResult.Present, false);
            var curve = new AudiometryCurveData { Earside = Earside.Left, TransducerData = new TransducerData { Type = TransducerType.AC } };
            dataSet.Add(curve);
            curve.ExtraData = new VRALogData(Earside.Left, curve.TransducerType) { Points = new List<VRAPoint>() };
            ((VRALogData)curve.ExtraData).Points.Add(point.VRAPoint);
            Assert.True(point.Result.CanScore() && point.Result.IsResponse());
            curve.Add(new AudiometryDataPoint { Frequency = point.Frequency, Level = (int)point.Level, Status = point.Result.ToAudStatus() });
            window.AddLogPoint(point);
            Assert.Equal(40, window.LoggingTables.Single().Columns.Single(c => c.HasAny).MinimumResult);

            // The reward: the selected playlist's video, whose file name the remote display is given.
            var playlists = new VRAPlaylistManager(false);
            var playlist = new VRAPlaylist { PlaylistName = "toys" };
            playlist.RewardVideos.Add(new RewardVideoDTO { RewardVideoName = "train", RewardVideoPath = "/videos/train.mp4", RewardVideoPathUri = new Uri("file:///videos/train.mp4") });
            playlists.Playlists.Add(playlist);
            playlists.SelectedPlaylist = playlist;
            Assert.Equal("train.mp4", Path.GetFileName(playlists.SelectedPath.LocalPath));

            // The session's data set as the database stores it and reads it back (032 SQLExpressSession.cs:120, 349):
            // its curve keeps the threshold and the log.
            var stored = new VROADataSet(TestId.TraditionalVRA);
            Assert.True(BaseSession.FromBinary(stored, BaseSession.ToBinary(dataSet)));
            var readBack = stored.Cast<AudiometryCurveData>().Single();
            Assert.Equal(AudStatus.Heard, readBack.Single(p => p.Frequency == 1000 && p.Level == 40).Status);
            var log = Assert.IsType<VRALogData>(readBack.ExtraData);
            Assert.Equal(VRAResult.Present, log.Points.Single().Result);

            var column = new VRALoggingViewModel(controller.Object) { DataSet = stored }.LoggingTables.Single().Columns.Single(c => c.HasAny);
            Assert.True(column.Equals(1000, Earside.Left, TransducerType.AC));
            Assert.Equal(40, column.MinimumResult);
        }
    }
}

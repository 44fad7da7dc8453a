using System;
using Modules.VROAModule.Base;
using Xunit;

namespace Modules.VROAModule.Tests
{
    /// <summary>The VROA test: the controller application names the reward to play by its number in the selected playlist.</summary>
    public class VroaRewardTests
    {
        private static RewardVideoDTO Reward(string name) =>
            new RewardVideoDTO { RewardVideoName = name, RewardVideoPath = "/videos/" + name, RewardVideoPathUri = new Uri("file:///videos/" + name) };

        [Fact]
        public void TheControllersRewardNumberPicksTheVideoTheScreensPlay()
        {
            var manager = new VRAPlaylistManager(false);
            var playlist = new VRAPlaylist { PlaylistName = "toys" };
            playlist.RewardVideos.Add(Reward("train.mp4"));
            playlist.RewardVideos.Add(Reward("duck.mp4"));
            manager.Playlists.Add(playlist);

            // A playlist starts at its first reward.
            manager.SelectedPlaylist = playlist;
            Assert.Equal(new Uri("file:///videos/train.mp4"), manager.SelectedPath);

            manager.Select(1);
            Assert.Equal(new Uri("file:///videos/duck.mp4"), manager.SelectedPath);

            // A number the playlist doesn't hold leaves the reward as it was.
            manager.Select(2);
            manager.Select(-1);
            Assert.Equal("duck.mp4", manager.SelectedReward.RewardVideoName);

            manager.Reset();
            Assert.Null(manager.SelectedPath);
        }
    }
}

/*
 * Sets a mocked player on a compact-disc MediaPlayerViewModel and checks that the player's track
 * names and id become the playlist, the first track is selected, and picking another track sets
 * the player's Index.
 */
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Playlists;
using Modules.BaseModule.ViewModels.Common;
using Moq;
using Xunit;

namespace Modules.BaseModule.Tests
{
    public class MediaPlayerTests
    {
        [Fact]
        public void ADiscsTracksBecomeThePlaylist_AndChoosingATrackMovesThePlayer()
        {
            var player = new Mock<IMediaPlayer>();
            // Makes Tracks and Index keep what is set, so the view model's write to Index can be
            // read back.
            player.SetupAllProperties();
            player.Object.Tracks = new[] { "Track 1", "Track 2" };
            player.Setup(p => p.TracksId).Returns("disc-7");
            var cd = new MediaPlayerViewModel(PlaylistType.CompactDisc) { MediaPlayer = player.Object };

            Assert.Equal(new[] { "Track 1", "Track 2" }, cd.Tracks.Select(t => t.Name).ToArray());
            Assert.Equal("disc-7", cd.Playlist.Id);
            Assert.Same(cd.Tracks[0], cd.SelectedTrack);

            cd.SelectedTrack = cd.Tracks[1];
            Assert.Equal(1, player.Object.Index);
        }
    }
}

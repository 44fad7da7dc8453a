using System.Collections.Generic;

namespace Common.Interfaces.Playlists
{
    /// <summary>Holds the playlists.</summary>
    public interface IPlaylistManager
    {
        IEnumerable<IPlaylist> Playlists { get; }

        bool IsPlaylistHidden(IPlaylist playlist);

        /// <summary>Shows (true) or hides (false) a playlist.</summary>
        void ShowPlaylist(IPlaylist playlist, bool show);
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A media player is either a wave-file playlist or a CD drive; CanLoad and CanEject show which
    /// features apply.
    /// </summary>
    public interface IMediaPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the code identification of the player.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets the path attached to this source, i.e. a wave file or a CD drive.
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// Gets if the player provides tracks / contains a playlist.
        /// </summary>
        bool IsTrackProvider { get; }

        /// <summary>
        /// Gets the tracks / playlist identification.
        /// </summary>
        string TracksId { get; }

        /// <summary>
        /// Gets or sets the user defined name of the playlist.
        /// </summary>
        string PlaylistName { get; set; }

        /// <summary>
        /// Gets or sets the tracks / playlist items.
        /// </summary>
        IList<string> Tracks { get; set; }

        /// <summary>
        /// Gets if the player can load / play files.
        /// </summary>
        bool CanLoad { get; }

        /// <summary>
        /// Gets the file filter used for adding tracks / files to the players playlist.
        /// </summary>
        string FileFilter { get; }

        /// <summary>
        /// Gets if the player can play according to the current settings / hardware.
        /// </summary>
        bool CanPlay { get; }

        /// <summary>
        /// Start / resume playing.
        /// </summary>
        bool Play();

        /// <summary>
        /// Stops the player.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets if the player is playing.
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Gets or sets the items list track index (i.e. what item in the list / playlist has its content played / put into the player).
        /// If the player is playing while the track index changes, the content of the player will be updated.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Gets the duration (length) of the currently playing / active playlist item in seconds.
        /// </summary>
        double Length { get; }

        /// <summary>
        /// Gets or sets the current playback time of the currently playing / active playlist item in seconds.
        /// </summary>
        double Position { get; set; }

        /// <summary>
        /// Gets or sets if the player will repeat the items in the playlist.
        /// </summary>
        bool Repeat { get; set; }

        /// <summary>
        /// Gets or sets if the player play the currently selected playlist item or the complete playlist.
        /// </summary>
        bool SingleTrack { get; set; }

        /// <summary>
        /// Ejects the CD (opens the CD tray etc.).
        /// </summary>
        void Eject();

        /// <summary>
        /// Gets if the tray can be ejected.
        /// </summary>
        bool CanEject { get; }
    }
}

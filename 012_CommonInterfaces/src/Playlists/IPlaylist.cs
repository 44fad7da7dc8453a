using System.Collections.Generic;

namespace Common.Interfaces.Playlists
{
    /// <summary>A list of tracks to play.</summary>
    public interface IPlaylist
    {
        PlaylistType PlaylistType { get; }

        /// <summary>Stable identification, e.g. the key of stored input calibration gains.</summary>
        string Id { get; }

        string Name { get; }

        IList<IAudioTrack> AudioTracks { get; }

        /// <summary>Index of the calibration tone track, null when there is none.</summary>
        int? CalibrationTrackIndex { get; }

        /// <summary>Input gains (dB) of the left and right channel of the tracks.</summary>
        double LeftAudGain { get; }

        double RightAudGain { get; }
    }
}

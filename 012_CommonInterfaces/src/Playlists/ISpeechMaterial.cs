using System.Collections.Generic;

namespace Common.Interfaces.Playlists
{
    /// <summary>Word lists recorded on the tracks of a playlist.</summary>
    public interface ISpeechMaterial
    {
        string Name { get; }

        SpeechMaterialType Type { get; }

        /// <summary>Version of the format the material was written in; empty when not given.</summary>
        string Schema { get; }

        IList<IWordList> WordLists { get; }

        /// <summary>Track index of the calibration tone, null when there is none.</summary>
        int? CalibrationFileIndex { get; }

        IPlaylist Playlist { get; }
    }
}

using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Playlists
{
    /// <summary>The words recorded on one track of a speech material.</summary>
    public interface IWordList
    {
        string Name { get; }

        IList<IWord> Words { get; }

        /// <summary>Index of the track in the material's playlist.</summary>
        int TrackIndex { get; }

        /// <summary>Channel of the track that holds the speech.</summary>
        Earside Earside { get; }

        /// <summary>Both channels hold the speech.</summary>
        bool IsBinaural { get; }

        /// <summary>Masking to use with this list; SignalType.None for the test's own.</summary>
        SignalType MaskingSignal { get; }

        MaskingFlags MaskingFlags { get; }

        /// <summary>Masking level (dB), null when not given.</summary>
        int? MaskingLevel { get; }
    }
}

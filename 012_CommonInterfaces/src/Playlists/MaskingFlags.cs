using System;

namespace Common.Interfaces.Playlists
{
    /// <summary>How a word list's masking is applied.</summary>
    [Flags]
    public enum MaskingFlags
    {
        None = 0,
        /// <summary>Masking is presented with the words.</summary>
        Forced = 1,
        /// <summary>Speech and masking levels are locked together.</summary>
        Locked = 2,
        /// <summary>The masking level is an offset from the speech level.</summary>
        IsOffset = 4,
    }
}

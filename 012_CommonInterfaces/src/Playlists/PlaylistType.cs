namespace Common.Interfaces.Playlists
{
    /// <summary>The source a playlist is played from.</summary>
    public enum PlaylistType
    {
        File,
        SpeechFile,
        CompactDisc,
    }

    public static class PlaylistTypeExtensions
    {
        /// <summary>The hearing loss and hearing aid simulators play files only.</summary>
        public static bool CanUseWithMhaHls(this PlaylistType type)
        {
            return type != PlaylistType.CompactDisc;
        }
    }
}

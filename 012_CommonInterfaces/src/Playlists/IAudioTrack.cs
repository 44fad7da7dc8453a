namespace Common.Interfaces.Playlists
{
    /// <summary>One track of a playlist.</summary>
    public interface IAudioTrack
    {
        string Name { get; }

        /// <summary>Position of the track in its playlist.</summary>
        int? Index { get; }

        string FileName { get; }
    }
}

namespace Common.Interfaces.Playlists
{
    /// <summary>A list of tracks to play.</summary>
    public interface IPlaylist
    {
    }
}

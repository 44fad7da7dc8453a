namespace Common.Interfaces.Playlists
{
    /// <summary>Holds the playlists.</summary>
    public interface IPlaylistManager
    {
    }
}

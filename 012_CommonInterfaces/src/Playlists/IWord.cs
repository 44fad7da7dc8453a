namespace Common.Interfaces.Playlists
{
    /// <summary>One word of a word list, found by its time on the list's track.</summary>
    public interface IWord
    {
        string Text { get; }

        /// <summary>Start and end on the track, in milliseconds.</summary>
        int StartTime { get; }

        int EndTime { get; }
    }
}

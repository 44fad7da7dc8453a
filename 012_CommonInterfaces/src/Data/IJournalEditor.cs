namespace Common.Interfaces.Data
{
    /// <summary>The journal editor of the program, registered while it is open.</summary>
    public interface IJournalEditor
    {
        /// <summary>The journal being edited</summary>
        IJournal CurrentJournal { get; }
    }
}

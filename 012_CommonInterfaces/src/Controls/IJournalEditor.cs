using Common.Interfaces.Data;

namespace Common.Interfaces.Controls
{
    /// <summary>The program's journal editor: the journal being edited now.</summary>
    public interface IJournalEditor
    {
        IJournal CurrentJournal { get; }
    }
}

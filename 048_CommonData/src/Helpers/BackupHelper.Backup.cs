using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Data;

namespace Common.Data.Helpers
{
  public partial class BackupHelper
  {
    /// <summary>
    /// Writes the sessions that hold unsaved data, or all that hold data when forced. A write
    /// also runs with nothing to write, so that its end re-arms the timer.
    /// </summary>
    public void Backup(IList<ISession> sessions, bool force)
    {
      if (sessions != null)
      {
        WriteAsync(sessions.Where(s => s != null && (force ? s.HasData : s.HasNewData)).ToList());
      }
    }

    /// <summary>
    /// Writes the journal when it holds unsaved text.
    /// </summary>
    public void Backup(IJournal journal)
    {
      if (journal != null)
      {
        WriteAsync(journal.HasNewData ? new List<IJournal> { journal } : new List<IJournal>());
      }
    }
  }
}

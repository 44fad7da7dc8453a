/*
 * A client's journal. It adds backup, rich-text binding, a Guid, database and read-only flags, the
 * owning client, Save and Unlink to the journal data.
 */
using Seldavex.MvvmTools.Interfaces;
using System;

namespace Common.Interfaces.Data
{
    public interface IJournal : IJournalData, IBackupable, IBindableRichTextBoxViewModel
    {
        Guid Guid { get; }
        bool IsInDatabase { get; }
        IClient Client { get; set; }
        bool IsReadOnly { get; }
        void Save();
        /// <summary>
        /// Removes the journal from the database.
        /// </summary>
        void Unlink();
    }
}

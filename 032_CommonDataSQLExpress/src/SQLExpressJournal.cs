/*
 * Stores free-text journal entries as journal rows tied to a patient row by its key. Save inserts
 * or updates the row and clears the modified flags, and Unlink deletes the row. LoadJournals fills
 * a client's collection with that client's rows. Entries created on any day but today load as
 * read-only. The client must be saved first, because mapping casts its key to int.
 */
using System;
using System.Linq;
using Common.Interfaces.Data;
using Common.Data.Common;
using Common.SuiteTools;
using Common.Data.SQLExpress.EF;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Interfaces;

namespace Common.Data.SQLExpress
{ 
    internal class SQLExpressJournal : Journal, IBackupable
    {
        public SQLExpressJournal()
        {
        }

        public SQLExpressJournal(IClient client, object dbKey = null) : base(client, dbKey)
        {
        }

        public override void Save()
        {
            using (SelviTixDbContext context = new SelviTixDbContext())
            { 
                // This new entity is used only on the insert path.
                EfJournal sqlJournal   = new EfJournal();
                if (DatabaseKey == null)
                {
                    MapJournaltoEntity(sqlJournal);
                    context.Journals.Add(sqlJournal);
                    context.SaveChanges();
                    // The key comes from the Id the database generated on SaveChanges.
                    DatabaseKey = sqlJournal.Id;
                }
                else
                {
                    EfJournal journal  = context.Journals.FirstOrDefault(x => x.Id == (int)DatabaseKey);
                    // If the row is gone, nothing is written, yet the flags below are still
                    // cleared.
                    if (journal != null)
                    {
                        MapJournaltoEntity(journal);
                        context.SaveChanges();
                    }
                }
                HasNewData = IsModified = false;
            }
        }

        /// <summary>
        /// Deletes the journal's row, if it has one, and clears the key.
        /// </summary>
        public override void Unlink()
        {
            if (DatabaseKey != null)
            {
                using (SelviTixDbContext context = new SelviTixDbContext())
                {
                    EfJournal journal = context.Journals.FirstOrDefault(x => x.Id == (int)DatabaseKey);
                    if (journal != null)
                    {
                        context.Journals.Remove(journal);
                        context.SaveChanges();
                    }
                }
            }
            // The base Unlink runs only after the row has been deleted.
            base.Unlink();
        }

        private void MapJournaltoEntity(EfJournal data)
        {
            // Requires a saved client. A null client key cannot be cast to int.
            data.PatientId      = (int)Client.DatabaseKey;

            // Id 0 marks an insert, which gets CreatedDate. Later saves set only UpdatedDate.
            if (data.Id == 0)
            {
                data.CreatedDate = DateTime.Now;
            }
            else
            {
                data.UpdatedDate = DateTime.Now;
            }

            data.Data           = TextData;

        }


        public static void LoadJournals(IClient client, AsyncObservableCollection<IJournal> journals )
        {
            // A client with no row has no journals to load.
            if (client.DatabaseKey == null) {return;}
            try
            {
                using var context     = new SelviTixDbContext();
                var       efJournals  = context.Journals.Where(x => x.PatientId == (int)client.DatabaseKey);
                if (efJournals == null) return;

                using SuppressCollectionNotifications _ = new SuppressCollectionNotifications(journals);
                foreach (var efJournal in efJournals)
                {
                    // IsReadOnly compares the creation date with today. An entry created yesterday
                    // or earlier loads read-only.
                    SQLExpressJournal journal = new SQLExpressJournal(client)
                    {
                        DatabaseKey = efJournal.Id,
                        CreateDate  = efJournal.CreatedDate,
                        IsReadOnly  = efJournal.CreatedDate.Date != DateTime.Today,
                        TextData    = efJournal.Data,
                        HasNewData  = false,
                        IsModified  = false
                    };
                    journals.Add(journal);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, and the collection keeps any journals added
                // before it.
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(ex, "\n\n"));
            }
        }
    }
}

/*
 * Reads and writes a client's journal records through PgDbContext. LoadJournals queries the
 * journal rows whose PatientId matches the client's database key. It maps each row into a new
 * PgJournal and appends it to the caller's collection inside a notification-suppression scope.
 * Save either inserts a new row and takes its generated Id as DatabaseKey, or updates the row
 * found by that key, and then clears the change flags.
 */
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.PostgreSQL.Entities;
using Common.Data.PostgreSQL.Internal;
using Common.Interfaces.Data;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.PostgreSQL
{
    public class PgJournal : Journal
    {
        public PgJournal() { }

        public PgJournal(IClient client) : base(client) { }

        public PgJournal(IClient client, int dbKey) : base(client, dbKey) { }

        public static void LoadJournals(IClient client, AsyncObservableCollection<IJournal> journals)
        {
            // Clients not stored in the database are skipped and the collection is left unchanged;
            // this also guards the int cast of DatabaseKey below.
            if (!client.IsInDatabase)
            {
                return;
            }

            try
            {
                using var context = new PgDbContext();
                var dbEntities = context.Journals.Where(j => j.PatientId == (int)client.DatabaseKey);

                if (dbEntities == null)
                {
                    return;
                }

                // Collection notifications are held back by this using scope for the whole loop of
                // additions.
                using var _ = new SuppressCollectionNotifications(journals, true);
                foreach (var dbEntity in dbEntities)
                {
                    if (dbEntity != null)
                    {
                        // HasNewData starts false because the journal mirrors a stored row rather
                        // than unsaved input.
                        var pgJournal = new PgJournal(client, dbEntity.Id) { HasNewData = false };
                        PgMapper.ToJournal(dbEntity, pgJournal);
                        ((IList<IJournal>)journals).Add(pgJournal);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as a warning instead of rethrown, so the collection
                // keeps only the journals added before the failure.
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(ex));
            }
            return;
        }

        public override void Save()
        {
            using (var context = new PgDbContext())
            {
                if (DatabaseKey == null)
                {
                    //Create new database journal entity and stor it in the database
                    var pgJournal = new PgDbJournal();
                    PgMapper.ToDBJournal(this, pgJournal);
                    context.Journals.Add(pgJournal);
                    context.SaveChanges();

                    // The database generates the Id during SaveChanges, so it is read only after
                    // that call; later saves take the update branch.
                    DatabaseKey = pgJournal.Id;
                }
                else
                {
                    var pgJournal = context.Journals.FirstOrDefault(x => x.Id == (int)DatabaseKey);
                    // If no row has this key, nothing is written, but the flags below are still
                    // cleared.
                    if (pgJournal != null)
                    {
                        PgMapper.ToDBJournal(this, pgJournal);
                        context.SaveChanges();
                    }
                }
                HasNewData = IsModified = false;
            }

            return;
        }

    }
}

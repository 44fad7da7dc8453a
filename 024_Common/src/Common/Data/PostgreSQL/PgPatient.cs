/*
 * Represents one patient held in the PostgreSQL store, keyed by the row Id passed to the
 * constructor or set by the first Save. Its Sessions and Journals collections are loaded lazily on
 * first read through PgSession and PgJournal, and Load clears and refills both. Save inserts a new
 * row when DatabaseKey is null and otherwise updates the existing row through PgMapper; Unlink
 * deletes the row. Each database operation opens and disposes its own PgDbContext.
 */
using System;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Common;
using Common.Data.PostgreSQL.Entities;
using Common.Data.PostgreSQL.Internal;
using Common.Interfaces;
using Common.Interfaces.Data;
using Newtonsoft.Json;

namespace Common.Data.PostgreSQL
{
    public class PgPatient : Client, IDatabaseObject
    {
        /// <summary>
        /// For patients not yet stored; Save treats a null DatabaseKey as a new patient.
        /// </summary>
        public PgPatient()
        {
        }


        /// <summary>
        /// Used by PgDatabase.LoadPatients with the row Id, so Save and Unlink find the existing
        /// row.
        /// </summary>
        public PgPatient(int dbKey) : base(dbKey)
        {
        }

        #region Client overrides

        /// <summary>
        /// JsonIgnore stops serialization from reading this property, and so from starting the
        /// database load below.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<IJournal> Journals
        {
            get
            {
                if (m_journals == null)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    PgJournal.LoadJournals(this, m_journals);
                }
                return m_journals;
            }
        }

        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<ISession> Sessions
        {
            get
            {
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    PgSession.LoadSessions(this, m_sessions);
                }
                return m_sessions;
            }
        }

        /// <summary>
        /// Goes through Sessions, so the collection is loaded first if Sessions has not been read
        /// or Load not called. New sessions are placed first.
        /// </summary>
        public override void Add(ISession session)
        {
            session.Client = this;
            Sessions.Insert(0, session);
        }

        /// <summary>
        /// Uses m_sessions directly, so Sessions must have been read or Load called first. Unlink
        /// runs before removal, so a failing delete throws and leaves the session listed.
        /// </summary>
        public override void Remove(ISession session)
        {
            if (session != null)
            {
                session.Unlink();
                _ = m_sessions.Remove(session);
                session.Client = null;
            }
        }

        public override void Remove(IJournal journal)
        {
        }

        /// <summary>
        /// Returns quietly for an unsaved patient or when the row is already gone. Exceptions reach
        /// the caller, so PgDatabase.Remove stops before touching its list. DatabaseKey is left as
        /// it was.
        /// </summary>
        public override void Unlink()
        {
            try
            {
                if (DatabaseKey == null)
                {
                    return;
                }

                using PgDbContext context = new PgDbContext();
                PgDbPatient dbPatient = context.Patients.FirstOrDefault(p => p.Id == (int)DatabaseKey);
                if (dbPatient == null)
                {
                    return;
                }

                // The patients sessions and session tests are deleted via the cascade delete flags in the table properties
                _ = context.Patients.Remove(dbPatient);
                _ = context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the lazy getters, this re-reads every time. The existing collection instances are
        /// kept and cleared rather than replaced, so code holding them sees the new contents.
        /// Returns true unless a load throws.
        /// </summary>
        public override bool Load()
        {
            if (m_sessions == null)
            {
                m_sessions = new AsyncObservableCollection<ISession>();
            }
            m_sessions.Clear();

            PgSession.LoadSessions(this, m_sessions);

            if (m_journals == null)
            {
                m_journals = new AsyncObservableCollection<IJournal>();
            }
            m_journals.Clear();
            PgJournal.LoadJournals(this, m_journals);

            return true;
        }

        /// <summary>
        /// A new patient gets CreatedDate set to now and is inserted; SaveChanges fills in the
        /// generated Id, which becomes DatabaseKey. If an existing key has no matching row, nothing
        /// is written and true is still returned.
        /// </summary>
        public override bool Save()
        {
            using PgDbContext context = new PgDbContext();
            var dbPatientNew = new PgDbPatient();
            if (DatabaseKey == null) // This is a new patient
            {
                CreatedDate = DateTime.Now;
                // convert the internal data format to a postgresql format
                dbPatientNew = PgMapper.ToDBPatient(this, null);
                context.Patients.Add(dbPatientNew);
                _ = context.SaveChanges();
                DatabaseKey = dbPatientNew.Id;
            }
            else // it already exists, get it
            {
                var dbPatientExisting = context.Patients.FirstOrDefault(x => x.Id == (int)DatabaseKey);

                if (dbPatientExisting != null)
                {
                    try
                    {
                        // convert the internal data format to a postgresql format
                        _ = PgMapper.ToDBPatient(this, dbPatientExisting);
                        _ = context.SaveChanges();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            if (DatabaseKey != null)
            {
                dbPatientNew.Id = (int)DatabaseKey;
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Helpers

        private AsyncObservableCollection<IJournal> m_journals;
        private AsyncObservableCollection<ISession> m_sessions;

        #endregion
    }
}

/*
 * Represents a patient, backed by one patient row through the EF context. Building it from a row
 * copies every field across. Save inserts or updates that row, and Unlink deletes it. Sessions and
 * journals load lazily on their first read, or eagerly through Load. Dates are kept in the row as
 * strings in TimeFormat under the invariant culture.
 */
using System;
using System.Linq;
using System.Globalization;
using Common.Interfaces.Data;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Interfaces;
using Newtonsoft.Json;
using Common.Interfaces.Enums;

namespace Common.Data.SQLExpress
{
    internal class SQLExpressClient : Client
    {
        /// <summary>
        /// Fourteen digits with no separators: four-digit year, then two digits each for month,
        /// day, 24-hour hour, minute and second. It matches SQLExpressDB.TimeFormat.
        /// </summary>
        private const string TimeFormat = "yyyyMMddHHmmss";

        private AsyncObservableCollection<ISession> m_sessions;
        /// <summary>
        /// Null until Journals is first read or Load runs.
        /// </summary>
        private AsyncObservableCollection<IJournal> m_journals;

        public SQLExpressClient() : base()
        {
        }

        /// <summary>
        /// The int constructor sets the key from the row Id before the fields are mapped.
        /// </summary>
        public SQLExpressClient(EfPatient sqlPatient) : this(sqlPatient.Id)
        {
            MapEntityToClient(sqlPatient);
        }

        public SQLExpressClient(int dbKey) : base(dbKey)
        {
        }

        [JsonIgnore, CloneIgnore]
        public override IObservableCollection<ISession> Sessions
        {
            get
            {
                // The first read queries the database, for a client that has a row. Until then
                // m_sessions stays null.
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    SQLExpressSession.LoadSessions(this, (int?)DatabaseKey, m_sessions);
                }

                return m_sessions;
            }
        }

        [JsonIgnore, CloneIgnore]
        public override IObservableCollection<IJournal> Journals
        {
            get
            {
                // Follows the same lazy pattern as Sessions. LoadJournals adds nothing for a
                // client whose key is null.
                if (m_journals == null)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    SQLExpressJournal.LoadJournals(this, m_journals);
                }
                return m_journals;
            }
        }

        public override void Add(ISession session)
        {
            // The back reference is set before the insert, so the session already points at this
            // client when the collection raises its add.
            session.Client = this;
            // Goes through Sessions, so the collection is loaded first if Sessions has not been read
            // or Load not called. The newest session goes to the front.
            Sessions.Insert(0, session);
        }

        public override void Add(IJournal journal)
        {
            // Journals cannot be attached through the client. This always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Existing collection instances are cleared and refilled rather than replaced, so anything
        /// bound to them keeps seeing the current data. The method always returns true.
        /// </summary>
        public override  bool Load()
        {
            if (m_sessions == null)
            {
                m_sessions = new AsyncObservableCollection<ISession>();
            }
            else
            {
                m_sessions.Clear();
            }

            SQLExpressSession.LoadSessions(this, (int?)DatabaseKey, m_sessions);

            if (m_journals == null)
            {
                m_journals = new AsyncObservableCollection<IJournal>();
            }
            else
            {
                m_journals.Clear();
            }
            SQLExpressJournal.LoadJournals(this, m_journals);

            return true;
        }

        public override void Remove(ISession session)
        {
            // The session's Unlink runs before it is taken out of the in-memory list.
            session.Unlink();
            m_sessions.Remove(session);
        }

        public override void Remove(IJournal journal)
        {
            journal.Unlink();
            // The null-conditional makes this a no-op on the list when journals were never loaded.
            m_journals?.Remove(journal);
        }

        public override void Unlink()
        {
            try
            {
                using (var context = new SelviTixDbContext())
                {
                    if (DatabaseKey != null)
                    {
                        var patient = context.Patients.FirstOrDefault(x => x.Id == (int)DatabaseKey);
                        context.Patients.Remove(patient);
                        context.SaveChanges();
                        // With the row deleted, the cleared key makes the client read as unsaved,
                        // so a later Save inserts a new row.
                        DatabaseKey = null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool Save()
        {
            using (var context = new SelviTixDbContext())
            {
                // A null key means no row exists yet. The row is inserted, and the key is taken
                // from the Id the database generates on SaveChanges.
                if (DatabaseKey == null)
                {
                    EfPatient sqlPatient = new EfPatient();

                    // CreatedDate is set before mapping, so the insert writes it into CreateDate.
                    CreatedDate = DateTime.Now;
                    MapClientToEntity(sqlPatient);
                    context.Patients.Add(sqlPatient);
                    context.SaveChanges();
                    DatabaseKey = sqlPatient.Id;
                }
                else
                {
                    // On the update path, a row missing for this key makes Save return false with
                    // nothing written.
                    EfPatient sqlPatient = context.Patients.FirstOrDefault(x => x.Id == (int)DatabaseKey);
                    if (sqlPatient != null)
                    {
                        MapClientToEntity(sqlPatient);
                        context.SaveChanges();
                        sqlPatient.Id = (int)DatabaseKey;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private void MapClientToEntity(EfPatient data)
        {
            data.UniqueId       = Guid;
            data.Active         = IsActive;
            data.Address        = Address1;
            data.Address2       = Address2;
            // A missing birth date is stored as an empty string, which MapEntityToClient reads
            // back as no birth date.
            data.Birthdate      = DateOfBirth.HasValue ? DateOfBirth.Value.ToString(TimeFormat, CultureInfo.InvariantCulture) : string.Empty;
            data.City           = City;
            data.Country        = Country;
            data.County         = Municipal;
            data.CreatedBy      = CreatedBy;
            data.Email          = Email;
            data.FirstName      = FirstName;
            data.Gender         = (int)Gender;
            data.LastName       = LastName;
            data.MiddleName     = MiddleName;
            data.Mobile         = MobilePhone;
            data.Number         = Number;
            data.Physician      = Physician;
            data.Remarks        = Comment;
            data.SSN            = SSN;
            data.State          = State;
            data.Telephone      = HomePhone;
            data.ZipCode        = ZipCode;
            // Id 0 marks an entity not yet inserted, which gets CreateDate. An existing row gets
            // only UpdateDate, so its stored CreateDate is kept.
            if (data.Id == 0)
            {
                data.CreateDate = CreatedDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
            }
            else
            {
                data.UpdateDate = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
            }
        }

        private void MapEntityToClient(EfPatient efPatient)
        {
            try
            {
                // A row without a UniqueId gets a fresh Guid here. It is written to the row only
                // on the next Save.
                Guid = efPatient.UniqueId != null ? efPatient.UniqueId.GetValueOrDefault() : Guid.NewGuid();
                Address1 = efPatient.Address;
                Address2 = efPatient.Address2;
                City = efPatient.City;
                Comment = efPatient.Remarks;
                Country = efPatient.Country;
                CreatedBy = efPatient.CreatedBy;
                // A null or malformed CreateDate falls back to the current time, and a null, empty
                // or malformed Birthdate reads as no birth date, so the fields after them are
                // still read.
                CreatedDate = DateTime.TryParseExact(efPatient.CreateDate, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime createdDate) ? createdDate : DateTime.Now;
                DateOfBirth = DateTime.TryParseExact(efPatient.Birthdate, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateOfBirth) ? dateOfBirth : (DateTime?)null;
                Email = efPatient.Email;
                FirstName = efPatient.FirstName;
                // Enum.ToObject accepts any int, so a stored value with no named Gender member is
                // kept as that raw value.
                Gender = (Gender)Enum.ToObject(typeof(Gender), efPatient.Gender);
                HomePhone = efPatient.Telephone;
                IsActive = efPatient.Active;
                LastName = efPatient.LastName;
                MiddleName = efPatient.MiddleName;
                MobilePhone = efPatient.Mobile;
                Municipal = efPatient.County;
                Number = efPatient.Number;
                Physician = efPatient.Physician;
                SSN = efPatient.SSN;
                State = efPatient.State;
                ZipCode = efPatient.ZipCode;
            }
            catch (Exception ex)
            {
                // A failure is logged and shown rather than thrown, so the constructor still
                // completes. Fields after the failing assignment keep their defaults.
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(ex, "\n\n"));
            }
        }
    }
}

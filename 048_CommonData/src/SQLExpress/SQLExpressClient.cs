/*
 * Holds one patient record in memory and writes it to the Patients table, opening a fresh Entity
 * Framework context for each save or delete. Setting the first or last name rebuilds a lowercase
 * search string. Sessions and journals are loaded lazily on first read, and Add and Remove keep
 * the in-memory session list in step with the database. Save inserts a row when ClientId is null
 * and then takes on the generated id; otherwise it updates the existing row. MapClienttoEntity
 * supplies the column values in both cases.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.Linq;
using Common.Data.SQLExpress.EF;

namespace Common.Data.SQLExpress
{
    internal class SQLExpressClient : PropertyChangeHelper, IClient
    {
        public SQLExpressClient()
        {
        }

        public Guid Guid => Guid.NewGuid();

        public int? ClientId { get; set; }

        private string m_firstName;
        public string FirstName 
        {
            get => m_firstName;
            // The search string is rebuilt only when SetProperty reports that the value actually
            // changed.
            set { if (SetProperty(value, ref m_firstName)) UpdateSeachString(); }
        }

        private string m_lastName;
        public string LastName
        {
            get => m_lastName;
            set { if (SetProperty(value, ref m_lastName)) UpdateSeachString(); }
        }

        public string MiddleName { get; set; }

        private Gender m_gender; 
        public Gender Gender
        {
            get => m_gender;
            set => SetProperty(value, ref m_gender);
        }

        public DateTime? DateOfBirth { get; set; }

        public int? Age
        {
            get
            {
                if (DateOfBirth == null)
                    return null;
                // Local time is used, so the age turns over at local midnight on the birthday.
                var today = DateTime.Now;
                var brthDate = DateOfBirth.Value;
                // This counts completed years. Someone born in December and read the following
                // January gets 0.
                var age = today.Year - brthDate.Year;
                // This subtracts one when the birthday has not yet come this year. For example,
                // someone born in June and read in March 24 calendar years later starts at 24.
                // Their birth date falls after today moved back 24 years, so the result is 23.
                if (brthDate.Date > today.Date.AddYears(-age))
                    age--;
                return age;
            }
        }

        public string SSN { get; set; }
        public string CreatedBy { get; set; }
        private DateTime createdDate;
        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { SetProperty(value, ref createdDate); }
        }
        /// <summary>
        /// A newly created client starts active until the flag is changed or loaded from the row.
        /// </summary>
        private bool m_isActive = true;
        public bool IsActive
        {
            get  => m_isActive;
            set => SetProperty(value,ref m_isActive);
        }
        public string Number { get; set; }
        public string Physician { get; set; }
        public string Comment { get; set; }
        public ModuleId ModuleId { get; set; }
        public Earside EarSideId { get; set; }

        AsyncObservableCollection<ISession> m_sessions;
        public IObservableEnumerable<ISession> Sessions
        {
            get
            {
                // The sessions are loaded once, on first read. This needs ClientId to have a
                // value: reading Sessions on an unsaved client throws when ClientId.Value is
                // taken.
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    SQLExpressSession.LoadSessions(this, ClientId.Value, m_sessions);
                }

                return m_sessions;
            }
        }

        AsyncObservableCollection<IJournal> m_journals;
        public IObservableEnumerable<IJournal> Journals
        {
            get
            {
                // An empty list counts as not loaded. Because of this, clearing it in Reload
                // forces the next read to query again, and a client with no journals queries on
                // every read.
                if (m_journals == null || m_journals.Count() == 0)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    SQLExpressJournal.LoadJournals(this, m_journals);
                }
                return m_journals;
            }
        }

        private string m_searchString;
        public string SearchString
        {
            get => m_searchString;
            private set => SetProperty(value, ref m_searchString);
        }

        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string State { get; set; }
        public int CountryId { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// m_sessions exists only after Sessions has been read once. Add loads it first, or starts an
        /// empty list for a client with no id.
        /// </summary>
        public void Add(ISession session)
        {
            session.Client = this;
            if (m_sessions == null)
            {
                if (ClientId.HasValue) _ = Sessions;
                else m_sessions = new AsyncObservableCollection<ISession>();
            }
            m_sessions.Add(session);
        }

        /// <summary>
        /// Only the journals are cleared, so the next Journals read reloads them. The loaded
        /// sessions are kept.
        /// </summary>
        public bool Reload()
        {
            m_journals?.Clear();
            return true;
        }

        /// <summary>
        /// Only SQLExpressSession instances are handled, and other session types are ignored. The
        /// row is found by SessionID and deleted if it exists. The session leaves the in-memory
        /// list even when no row matched.
        /// </summary>
        public void Remove(ISession session)
        {
            try
            {
                using (var entities = new SelviTixDBEntities())
                {
                    SQLExpressSession sessionx = session as SQLExpressSession;
                    if (sessionx != null)
                    {
                        var rec = entities.Sessions.Where(x => x.id == sessionx.SessionID).FirstOrDefault();
                        if (rec != null)
                        {
                            entities.Sessions.Remove(rec);
                            entities.SaveChanges();
                        }
                        m_sessions.Remove(session);
                    }

                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        public void Remove(IJournal journal)
        {
        }

        /// <summary>
        /// Deletes the Patients row whose id equals ClientId, using its own context.
        /// </summary>
        public void RemoveFromDatabase()
        {
            try
            {
                using (var entities = new SelviTixDBEntities())
                {
                    var rec = entities.Patients.Where(x => x.id == ClientId).FirstOrDefault();
                    entities.Patients.Remove(rec);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// For a new client, SaveChanges fills the generated key into data.id, which then becomes
        /// ClientId. For an existing client, the row is fetched by id and its columns are
        /// overwritten. The result is true once ClientId has a value.
        /// </summary>
        public bool Save()
        {
            using (var entities = new SelviTixDBEntities())
            {
                var data = new Patient();
                // data is still a blank Patient with id 0 here, which makes MapClienttoEntity set
                // createdate instead of updatedate.
                if (!ClientId.HasValue)
                {
                    MapClienttoEntity(data);
                    entities.Patients.Add(data);
                    entities.SaveChanges();
                    ClientId = data.id;
                }
                else
                {
                    // The tracked entity is loaded in this context, so SaveChanges writes the
                    // mapped columns back as an update.
                    var entity = entities.Patients.Where(x => x.id == ClientId).First();
                    if (entity != null)
                    {
                        try
                        {
                            MapClienttoEntity(entity);
                            entities.SaveChanges();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                if (ClientId.HasValue)
                {
                    data.id = ClientId.Value;
                    return true;
                }
                return false;
            }

        }

        private void MapClienttoEntity(Patient data)
        {
            // The backing fields hold the same values as FirstName and LastName.
            data.firstname = m_firstName;
            data.lastname = m_lastName;
            data.gender = (int)Gender;
            // Dates are stored as 14-digit text, year through seconds, which must match the
            // TryParseExact format in Connect. An empty string stands for no birth date and is read
            // back as null.
            data.birthdate = DateOfBirth.HasValue ? DateOfBirth.Value.ToString("yyyyMMddHHmmss") : "";
            data.address = Address1;
            data.address2 = Address2;
            data.zipcode = ZipCode;
            data.city = City;
            data.state = State;
            data.country_id = CountryId;
            data.telephone = HomePhone;
            data.mobile = MobilePhone;
            data.email = Email;
            data.pid = SSN;

            // data.id is 0 only for a Patient that has not been saved yet. Inserts stamp
            // createdate and updates stamp updatedate, both in the same 14-digit format as the
            // birth date.
            if (data.id == 0) data.createdate = DateTime.Now.ToString("yyyyMMddHHmmss"); else data.updatedate = DateTime.Now.ToString("yyyyMMddHHmmss");

            data.physician = Physician;
            data.active = IsActive;
            data.remarks = Comment;

        }

        /// <summary>
        /// The first and last names are joined with a single space only when both exist, then
        /// lowercased. For example, "Ab" and "Cd" give "ab cd", a last name "Cd" alone gives "cd",
        /// and two null names give null.
        /// </summary>
        private void UpdateSeachString()
        {
            var st = m_firstName;
            if (m_lastName != null)
            {
                if (st != null) st += " ";
                st += m_lastName;
            }

            SearchString = st?.ToLower();
        }
    }
}

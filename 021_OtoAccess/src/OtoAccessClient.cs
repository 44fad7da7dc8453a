/*
 * Presents one database patient as an IClient. Most client properties read straight through to
 * AtlasPatient, and only ClientId, CreatedBy and Number hold their own values. Sessions and
 * journals load from the patient on first access, through OtoAccessSession.LoadSessions and
 * OtoAccessJournal.LoadJournals. Load clears both collections and fills them again, and Add sets
 * the item's Client back to this object before inserting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ISession = Common.Interfaces.Data.ISession;

namespace OtoAccess
{
    /// <summary>
    /// AtlasPatient is assigned only by the constructor, so every patient-backed property depends
    /// on the instance having been built with a patient.
    /// </summary>
    internal class OtoAccessClient : PropertyChangeHelper, IClient
    {
        public OtoAccessClient()
        {

        }

        public OtoAccessClient(IPatient atlasPatient)
        {
            AtlasPatient = atlasPatient;
        }

        /// <summary>
        /// Both backing fields stay null until their property getter or Load first fills them.
        /// </summary>
        private AsyncObservableCollection<ISession> m_sessions;
        private AsyncObservableCollection<IJournal> m_journals;

        // not serialised
        [JsonIgnore, CloneIgnore]
        public IPatient AtlasPatient { get; }

        public Guid Guid
        {
            get => AtlasPatient.UniqueId;
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// The key is the patient's Id. Its setter ignores the value, so the key cannot be changed
        /// through this object.
        /// </summary>
        [JsonIgnore, CloneIgnore]
        public object DatabaseKey
        {
            get => AtlasPatient.Id;
            protected set {}
        }

        public string FirstName
        {
            get => AtlasPatient.FirstName;
            set => throw new NotImplementedException();
        }

        public string LastName
        {
            get => AtlasPatient.LastName;
            set => throw new NotImplementedException();
        }

        public string MiddleName
        {
            get => AtlasPatient.Middlename;
            set => throw new NotImplementedException();
        }

        public Gender Gender
        {
            get => AtlasPatient.Gender;
            set => throw new NotImplementedException();
        }

        public DateTime? DateOfBirth
        {
            get => AtlasPatient.BirthDate;
            set => throw new NotImplementedException();
        }

        public string SSN
        {
            get => AtlasPatient.SocialSecurityNumber;
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// ClientId, CreatedBy and Number are kept only in this object and are not read from
        /// AtlasPatient.
        /// </summary>
        public int? ClientId { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedDate
        {
            get => AtlasPatient.CreateDate;
            set => throw new NotImplementedException();
        }
        public bool IsActive
        {
            // A patient whose Active flag is null reads as inactive.
            get => AtlasPatient.Active.GetValueOrDefault();
            set => throw new NotImplementedException();
        }

        public string Number { get; set; }
        
        public string Physician
        {
            get => AtlasPatient.Physician;
            set => throw new NotImplementedException();
        }
        public string Comment
        {
            get => AtlasPatient.Remarks;
            set => throw new NotImplementedException();
        }
        /// <summary>
        /// The first read creates the collection and loads every session of the patient; later
        /// reads return that same instance.
        /// </summary>
        public IObservableCollection<ISession> Sessions
        {
            get
            {
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    OtoAccessSession.LoadSessions(m_sessions, AtlasPatient);
                }

                return m_sessions;
            }
        }
        /// <summary>
        /// The first read loads the patient's journals. Each journal is built by LoadJournals with
        /// its own OtoAccessClient, not with this instance.
        /// </summary>
        public IObservableCollection<IJournal> Journals
        {
            get
            {
                if (m_journals == null)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    OtoAccessJournal.LoadJournals(AtlasPatient, m_journals);
                }

                return m_journals;
            }
        }

        public string Address1
        {
            get => AtlasPatient.Address;
            set => throw new NotImplementedException();
        }
        public string Address2
        {
            get => AtlasPatient.Address2;
            set => throw new NotImplementedException();
        }
        public string City
        {
            get => AtlasPatient.City;
            set => throw new NotImplementedException();
        }
        public string ZipCode
        {
            get => AtlasPatient.ZipCode;
            set => throw new NotImplementedException();
        }
        public string State
        {
            get => AtlasPatient.State;
            set => throw new NotImplementedException();
        }
        public string Country
        {
            get => AtlasPatient.Country;
            set => throw new NotImplementedException();
        }

        public int CountryId
        {
            get => AtlasPatient.CountryId;
            set => throw new NotImplementedException();
        }

        public string HomePhone
        {
            get => AtlasPatient.Phone;
            set => throw new NotImplementedException();
        }
        public string MobilePhone
        {
            get => AtlasPatient.Mobile;
            set => throw new NotImplementedException();
        }
        public string Email
        {
            get => AtlasPatient.Email;
            set => throw new NotImplementedException();
        }
        public void Add(ISession session)
        {
            // Only OtoAccessSession is accepted, because the Client back-reference is set on that
            // concrete type.
            if (!(session is OtoAccessSession oas))
            {
                throw new ArgumentException("Session must be of type OtoAccessSession");
            }

            oas.Client = this;
            // Goes through Sessions, so the collection is loaded before the insert.
            Sessions.Insert(0,oas);
        }

        public void Add(IJournal journal)
        {
            if (!(journal is OtoAccessJournal oaj))
            {
                throw new ArgumentException("Journal must be of type OtoAccessJournal");
            }

            oaj.Client = this;

            // Reading Journals makes sure m_journals is loaded and non-null before the direct add.
            // A journal already in the list is skipped, so adding it twice keeps one copy.
            if (!Journals.Contains(journal))
            {
                m_journals.Add(journal);
            }
        }

        public void Remove(ISession session)
        {
            throw new NotImplementedException();
        }

        public void Remove(IJournal journal)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears both collections with notifications suppressed and reloads them from the
        /// database.
        /// </summary>
        public bool Load()
        {
            try
            {
                // ??= creates the collections without going through the lazy getters, which would
                // load the data once there and then again below.
                m_sessions ??= new AsyncObservableCollection<ISession>();
                m_journals ??= new AsyncObservableCollection<IJournal>();
                using (new SuppressCollectionNotifications(m_sessions, true))
                using (new SuppressCollectionNotifications(m_journals, true))
                {
                    // Clearing first stops a second Load from adding duplicates of sessions and
                    // journals already present.
                    m_journals.Clear();
                    m_sessions.Clear();
                    OtoAccessSession.LoadSessions(m_sessions, AtlasPatient);
                    OtoAccessJournal.LoadJournals(AtlasPatient, m_journals);
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and false is returned. The collections can be
                // left cleared or partly filled.
                ErrorLogger.Log("OtoAccessDatabase_Client_Load", e.ToString());

                return false;
            }

            return true;
        }
        public bool Save()
        {
            throw new NotImplementedException();
        }

        [JsonIgnore, CloneIgnore]
        public bool IsInDatabase => DatabaseKey != null;
        
        [JsonIgnore, CloneIgnore]
        public DateTime DatabaseDate { get; protected set; }

        public void Link(IDatabaseObject dbo)
        {
            throw new NotImplementedException();
        }

        public void Unlink()
        {
            throw new NotImplementedException();
        }

        public void RemoveFromDatabase() => Unlink();

        /// <summary>
        /// Holding the lock on this instance, CloneHelper copies this client into a new ClientData,
        /// so the result is a ClientData and not an OtoAccessClient.
        /// </summary>
        public IClientData Clone()
        {
            lock (this)
            {
                return CloneHelper.Clone<IClientData>(this, new ClientData());
            }
        }
    }
}

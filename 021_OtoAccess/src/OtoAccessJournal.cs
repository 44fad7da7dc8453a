/*
 * Stores a journal as a database session tagged with the StudioJournal GUID, whose first test
 * carries the journal's TextData bytes. LoadJournals builds one journal per such session of a
 * patient, and the constructor reads the text and creation date. Save creates the session on first
 * use, writes the text into its first test and saves it. A journal counts as read-only unless its
 * session was created today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.SuiteTools;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using ISession = SELDAVEX.Common.DatabaseInterface.ISession;

namespace OtoAccess
{
    internal class OtoAccessJournal : Common.Data.Common.Journal
    {
        private static readonly Guid JournalGuid = KnownModuleGUIDs.StudioJournal;

        /// <summary>
        /// The journal's database session; it stays null for a new journal until Save creates it.
        /// </summary>
        private ISession m_journalSession;

        public OtoAccessJournal()
        {
        }

        /// <summary>
        /// Data is loaded only when a client is given. The flags are reset afterwards because
        /// filling TextData during loading would otherwise leave a freshly read journal marked as
        /// changed.
        /// </summary>
        public OtoAccessJournal(OtoAccessClient client = null, ISession journalSession = null)
        : base(client)
        {
            m_journalSession = journalSession;

            if (client != null)
            {
                Load();
            }

            // because of deserialisation
            HasNewData = IsModified = false;
        }

        [JsonIgnore, CloneIgnore]
        public override object DatabaseKey
        {
            // The key stays null until a session exists, which for a new journal means until its
            // first Save.
            get => m_journalSession?.Id;
            protected set { }
        }

        public override void Save()
        {
            // The new session is tagged with the application GUID and the journal GUID, so a later
            // LoadJournals call finds it.
            if (m_journalSession == null)
            {
                var o = (Client as OtoAccessClient)?.AtlasPatient?.GetInstance<ISession>(); // create instance

                o.ApplicationId = OtoAccessMapper.ApplicationGuid;
                o.ModuleId = JournalGuid;

                m_journalSession = o;
            }

            PopulateJournal();

            m_journalSession.Save(true);
            // PopulateJournal may skip an empty journal, but the session is saved and the flags
            // are cleared in either case.
            HasNewData = IsModified = false;
        }

        private void PopulateJournal()
        {
            // An empty journal writes no test, so an existing test keeps its previous bytes.
            if (TextData == null || Document.Blocks.Count == 0)
            {
                return;
            }

            try
            {
                // The first test is reused. Only a session with no tests gets a new one named
                // "StudioJournal".
                var test = m_journalSession.Tests.FirstOrDefault();
                if (test == null)
                {
                    test = m_journalSession.GetInstance<ITest>();
                    test.Name = "StudioJournal";
                }

                test.Data = TextData;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccess", e.ToString());
                throw;
            }
        }

        private void Load()
        {
            var data = m_journalSession?.Tests?.FirstOrDefault()?.Data;
            if (data != null)
            {
                // IsReadOnly is true unless the session's creation day is today. For example, a
                // journal created yesterday opens read-only.
                TextData = data;
                CreateDate = m_journalSession.CreateDate;
                IsReadOnly = m_createDate.Date != DateTime.Today;
            }
        }

        /// <summary>
        /// Every session whose module GUID is StudioJournal becomes one journal, in the patient's
        /// session order.
        /// </summary>
        public static void LoadJournals(IPatient atlasPatient, IList<IJournal> journals)
        {
            foreach (var s in atlasPatient.Sessions.Where(s => s.ModuleId == JournalGuid))
            {
                var j = new OtoAccessJournal(new OtoAccessClient(atlasPatient), s);
                journals.Add(j);
            }
        }
    }
}

/*
 * A client built from a Noah Patient, copying its identity fields. Patient reads DatabaseKey back
 * as a Patient. Sessions and Journals are built on first access from the actions of all the
 * patient's sessions, newest first, and then cached, so actions added later do not appear in them.
 * Sessions keeps actions whose Noah code maps to a module and ear side, and whose module is in
 * DatabaseManager.ModuleIds when that list is set. Journals keeps actions of the journal data
 * type. Neither collection is serialized or cloned.
 */
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Noah.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Noah.Common
{
    /// <summary>
    /// The Noah patient; its sessions and journals are read from the patient's actions on first use.
    /// </summary>
    internal class NoahClient : Client
    {
        private AsyncObservableCollection<ISession> m_sessions;
        private AsyncObservableCollection<IJournal> m_journals;

        public NoahClient()
        {
        }

        public NoahClient(Patient patient) : base(patient)
        {
            Guid = patient.Guid;
            FirstName = patient.FirstName;
            LastName = patient.LastName;
            DateOfBirth = patient.BirthDate;
            // The gender is converted by numeric value, so each Noah code maps to the Gender
            // member with the same number.
            Gender = (Gender)patient.Gender;
        }

        /// <summary>
        /// Null when DatabaseKey is not a Patient, which leaves Actions empty and both collections
        /// empty.
        /// </summary>
        [JsonIgnore]
        private Patient Patient => DatabaseKey as Patient;

        /// <summary>
        /// Every action of the patient's sessions, today's session last.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Action> Actions
            => Patient == null ? Enumerable.Empty<Action>()
                : Patient.Sessions.Append(Patient.CurrentSession).SelectMany(s => s.Actions);

        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<ISession> Sessions
        {
            get
            {
                // Built once; every later read returns this same collection.
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    foreach (var action in Actions.OrderByDescending(a => a.CreateDate))
                    {
                        // Actions whose code does not map to a module are skipped, and a null
                        // ModuleIds list lets every mapped module through.
                        if (NoahHelper.NoahCodeToModuleId(action, out ModuleId moduleId, out Earside earside)
                            && (DatabaseManager.ModuleIds == null || DatabaseManager.ModuleIds.Contains(moduleId)))
                        {
                            m_sessions.Add(new NoahSession(action, moduleId, earside, this));
                        }
                    }
                }

                return m_sessions;
            }
        }

        [JsonIgnore]
        [CloneIgnore]
        public override IObservableCollection<IJournal> Journals
        {
            get
            {
                if (m_journals == null)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    // Only actions whose data type code equals the journal code become journals,
                    // newest first.
                    foreach (var action in Actions.Where(a => a.DataType.Code == (short)NoahDataTypeCode.Journal).OrderByDescending(a => a.CreateDate))
                    {
                        m_journals.Add(new NoahJournal(this, action));
                    }
                }

                return m_journals;
            }
        }
    }
}

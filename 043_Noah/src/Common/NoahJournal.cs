/*
 * Keeps journal text in a Noah action's private data. The constructor loads the text and time from
 * an existing action and makes journals from other days read only. Save either adds a new journal
 * action to the current session or rewrites the existing one. Both paths then mark the journal
 * unmodified.
 */
using System;
using Common.Interfaces.Data;
using Noah.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Noah.Common
{
    /// <summary>
    /// A journal kept as a Noah journal action; its text is the action's private data.
    /// </summary>
    internal class NoahJournal : global::Common.Data.Common.Journal
    {
        private Himsa.Noah.Modules.Action m_action;

        public NoahJournal()
        {
        }

        public NoahJournal(IClient client, Himsa.Noah.Modules.Action action = null) : base(client)
        {
            m_action = action;
            if (m_action != null)
            {
                TextData = m_action.GetPrivateData();
                CreateDate = NoahHelper.GetActionTime(m_action);
                // Journals of earlier days are kept as they are.
                IsReadOnly = CreateDate.Date != DateTime.Today;
            }

            // The loaded state counts as unedited, also for a journal without an action.
            HasNewData = IsModified = false;
        }

        [JsonIgnore, CloneIgnore]
        public override object DatabaseKey
        {
            get => m_action;
            // A value that is not a Noah action leaves the journal without one.
            protected set => m_action = value as Himsa.Noah.Modules.Action;
        }

        public override void Save()
        {
            var database = NoahDatabase.Current;
            if (database == null || !database.EnsureConnected())
            {
                // Without a connected database nothing is written and the modified flags stay set.
                return;
            }

            // No action yet means the journal was never saved, so a new one is added to the
            // current session.
            if (m_action == null)
            {
                m_action = new Himsa.Noah.Modules.Action
                {
                    DataType = database.NoahHelper.FixDataType(new Himsa.Noah.Modules.DataType { Code = (short)NoahDataTypeCode.Journal }),
                    Description = database.NoahHelper.ModuleName,
                    DeviceType = database.NoahHelper.DeviceType,
                    ModuleId = database.NoahHelper.ModuleId,
                    // Sessions saved with this journal are grouped under its creation date.
                    ActionGroup = CreateDate
                };
                m_action.SetPrivateData(TextData);
                database.ModuleApi.CurrentSession.Actions.Add(m_action);
            }
            else
            {
                // An existing action is updated in place and its modified time is stamped.
                m_action.SetPrivateData(TextData);
                m_action.LastModifiedDate = DateTime.Now;
            }

            HasNewData = IsModified = false;
        }
    }
}

/*
 * Wraps one stored module-API action as a session. The constructor records the action's dates and
 * group, and the data sets are filled lazily the first time Load runs, for example from the Guid
 * or Journal getters. Load prefers the private JSON block, whose embedded backup stream restores
 * the full session, and falls back to parsing the action's public data. Save writes the session
 * back, either by filling the existing action in place or by building a new action from the module
 * id, ear side and compatible format and adding it to the current session's action list. NoahData
 * holds the JSON block both paths share: the session Guid, the linked journal Guid and the backup
 * bytes.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Himsa.Noah.Modules;
using Noah.Converters;
using Noah.Enums;
using Newtonsoft.Json;
using NoahData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Noah.Common
{
    [JsonObject(MemberSerialization.OptOut)]
    internal class NoahSession : BaseSession, IObservableEnumerable<IDataSet>, IBackupable
    {
        /// <summary>
        /// Windows virtual-key code of the P key; holding Shift+P while loading skips the private
        /// data, see LoadPrivateData.
        /// </summary>
        private const int VirtualKeyP = 0x50;

        /// <summary>
        /// Backing action from the database; null for a session not yet saved, such as a clone.
        /// Exposed as DatabaseKey and replaced by Save.
        /// </summary>
        private Himsa.Noah.Modules.Action? m_noahAction;
        /// <summary>
        /// Parsed private block; its Guid and JournalGuid feed the Guid and Journal properties.
        /// </summary>
        private readonly NoahData m_noahData = new();

        #region Construction
        /// <summary>
        /// Only an existing action sets the dates and marks the session unloaded; no data is read
        /// here.
        /// </summary>
        public NoahSession(Himsa.Noah.Modules.Action? noahAction, ModuleId moduleId, Earside earside, IClient? client = null) : base(moduleId, earside, client)
        {
            m_noahAction = noahAction;
            if (m_noahAction != null)
            {
                CreationDate = NoahHelper.GetActionTime(m_noahAction);
                // A default ActionGroup means no group, so Group becomes null rather than a
                // minimum date.
                Group = m_noahAction.ActionGroup == default ? default(DateTime?) : m_noahAction.ActionGroup;
                // When the action carries no time, fall back to its last-modified date or, failing
                // that, its create date.
                if (CreationDate == default)
                {
                    CreationDate = DatabaseDate;
                }
                m_isLoaded = false;
            }
        }

        #endregion Construction

        #region Properties
        [JsonIgnore]
        private NoahDatabase Database => NoahDatabase.Current;

        [CloneIgnore]
        [JsonIgnore]
        public override object? DatabaseKey
        {
            get => m_noahAction;
            // Values that are not actions are stored as null.
            protected set => m_noahAction = value as Himsa.Noah.Modules.Action;
        }

        [JsonIgnore]
        public override bool IsInDatabase => m_noahAction != null;

        [JsonIgnore]
        public override DateTime DatabaseDate => m_noahAction != null ? m_noahAction.LastModifiedDate == default ? m_noahAction.CreateDate : m_noahAction.LastModifiedDate : default;

        [JsonIgnore]
        public NoahHelper NoahHelper => Database.NoahHelper;

        /// <summary>
        /// Reading the Guid forces the lazy load so the value comes from the stored private data;
        /// the setter ignores assignments. Without stored data it is the random Guid made when
        /// NoahData was constructed.
        /// </summary>
        public override Guid Guid
        {
            get
            {
                _ = Load();
                return m_noahData.Guid;
            }
            protected set { }
        }

        /// <summary>
        /// -1 marks a session with no backing action.
        /// </summary>
        [JsonIgnore]
        public int ActionId => m_noahAction?.Id ?? -1;

        [JsonIgnore]
        [CloneIgnore]
        public override IJournal? Journal
        {
            get
            {
                // Loading first may restore JournalGuid from the private block before it is
                // searched below.
                _ = Load();

                if (base.Journal != null)
                {
                    return base.Journal;
                }

                if (Client == null)
                {
                    return null;
                }

                // Resolution order: the journal whose Guid was stored, else the newest journal
                // created on the same calendar day as the session. Example: a session created at
                // 10:00, with journals from 09:00 and 15:00 that day, picks the 15:00 one. A match
                // is cached in base.Journal so later reads skip the search.
                IJournal? journal = Client.Journals.FirstOrDefault(n => n.Guid == m_noahData.JournalGuid);
                journal ??= Client.Journals.OrderByDescending(n => n.CreateDate).FirstOrDefault(n => n.CreateDate.Date == CreationDate.Date);
                base.Journal = journal;

                return base.Journal;
            }
            set
            {
                // Comparing against the getter means this may load and resolve the journal first;
                // assigning the current journal raises no change.
                if (value == Journal)
                {
                    return;
                }

                base.Journal = value;
                // Setting null clears the stored journal Guid.
                m_noahData.JournalGuid = value?.Guid ?? default;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public override bool IsReadOnly => NoahHelper.IsActionReadOnly(m_noahAction);

        public override string? Description
        {
            get
            {
                string? desc = base.Description;
                // Prefixes the module name, or the entry assembly name when that is null, and a
                // space. Example: module name Fit with no base description gives "Fit ".
                return (NoahHelper.ModuleName ?? Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty) + " " + (desc ?? string.Empty);
            }
        }

        #endregion Properties

        #region Public Methods

        public override object Clone()
        {
            // The clone has no action, so it is not in the database and saving it creates a new
            // action.
            var clone = new NoahSession(null, ModuleId, Earside);
            CloneTo(clone);
            return clone;
        }

        public override bool Save(bool asNew = false)
        {
            // A read-only action can only be saved as a new copy.
            if (IsReadOnly && !asNew)
            {
                return false;
            }

            if (!Database.EnsureConnected())
            {
                return false;
            }

            try
            {
                // Captured before the save so change notifications are raised only if IsModified
                // actually changes.
                bool isModified = IsModified;

                // Refreshes the description before it is truncated into the action below.
                _ = UpdateDescription(true);

                // Stamps the session group, adds the action and returns the instance re-read by
                // its new id, or null if none matches. On failure the exception is enriched with
                // the data type, blob sizes and size limits, then rethrown to the outer handler.
                Himsa.Noah.Modules.Action _SaveNewAction(Himsa.Noah.Modules.Action action)
                {
                    try
                    {
                        action.ActionGroup = Group != null ? Group.Value : default;
                        int actionId = Database.ModuleApi!.CurrentSession.Actions.Add(action);
                        return Database.ModuleApi.CurrentSession.Actions.FirstOrDefault(bq => bq.Id == actionId);
                    }
                    catch (Exception e)
                    {
                        e.Data.Add("NoahVersion", Noah.NoahHelper.NoahVersion.ToString());
                        e.Data.Add("ActionCode", action.DataType.Code);
                        e.Data.Add("ActionFormat", action.DataType.Format);
                        e.Data.Add("PublicDataSize", action.GetPublicData()?.Length ?? 0);
                        e.Data.Add("PrivateDataSize", action.GetPrivateData()?.Length ?? 0);
                        e.Data.Add("MaxPublicDataSize", Himsa.Noah.Modules.ModuleAPI.GetNoahProperties()?.MaxBigBlobSize ?? 0);
                        e.Data.Add("MaxPrivateDataSize", Himsa.Noah.Modules.ModuleAPI.GetNoahProperties()?.MaxBigBlobSize ?? 0);
                        throw;
                    }
                }

                bool _try()
                {
                    try
                    {
                        // A throw while filling the existing action switches the save to creating
                        // a new one.
                        return NoahActionConverter.PopulateAction(this, m_noahAction!);
                    }
                    catch
                    {
                        asNew = true;
                        return false;
                    }
                }

                // Try to update the existing action in place; if populating it throws, _try sets
                // asNew so the block below writes a fresh action instead. An action that could not
                // be filled is not saved, and the user is told.
                if (m_noahAction != null && !asNew && !_try() && !asNew)
                {
                    SuiteProps.ErrorMessageBox(SuiteProps.ResourceString("Noah_ActionNotFilled"));
                    return false;
                }

                if (m_noahAction == null || asNew)
                {
                    short noahCode;
                    Himsa.Noah.Modules.Action? nextAction;
                    // The data type code depends on the module, the ear side and the format the
                    // converter can write.
                    short compatibleFormat = DataSetConverter.GetCompatibleFormat(ModuleId);
                    noahCode = NoahHelper.ModuleIdToNoahCode(ModuleId, Earside, compatibleFormat);

                    // Kept so that a failed fill restores the old action instead of leaving a
                    // half-filled one.
                    Himsa.Noah.Modules.Action? previousAction = m_noahAction;
                    // Description is cut to at most 64 characters; a 70-character text keeps its
                    // first 64.
                    m_noahAction = new Himsa.Noah.Modules.Action
                    {
                        DataType = NoahHelper.FixDataType(new Himsa.Noah.Modules.DataType()
                        {
                            Code = noahCode,
                            Format = compatibleFormat,
                            FormatExt = 0
                        }),
                        Description = Description?.Substring(0, Math.Min(Description.Length, 64)),
                        DeviceType = NoahHelper.DeviceType
                    };

                    if (!NoahActionConverter.PopulateAction(this, m_noahAction))
                    {
                        m_noahAction = previousAction;
                        SuiteProps.ErrorMessageBox(SuiteProps.ResourceString("Noah_ActionNotFilled"));
                        return false;
                    }

                    // A journal with data overrides the group, so the new action is grouped under
                    // that journal's creation time.
                    if (Journal != null && Journal.HasData)
                    {
                        m_noahAction.ActionGroup = Journal.CreateDate;
                        Group = Journal.CreateDate;
                    }

                    // The converter may return a different action to store. In that case that
                    // action is added and m_noahAction keeps the filled local instance; otherwise
                    // m_noahAction becomes the added action re-read from the database.
                    nextAction = NoahActionConverter.ConvertSaveAction(ModuleId, m_noahAction);
                    if (nextAction != null)
                    {
                        _ = _SaveNewAction(nextAction);
                    }
                    else
                    {
                        m_noahAction = _SaveNewAction(m_noahAction);
                    }
                }
                else
                {
                    // The existing action was filled in place by _try; only its description is
                    // refreshed here, and a converted action, if one is returned, is added as a
                    // new entry.
                    m_noahAction.Description = Description?.Substring(0, Math.Min(Description.Length, 64));
                    Himsa.Noah.Modules.Action? nextAction = NoahActionConverter.ConvertSaveAction(ModuleId, m_noahAction);
                    if (nextAction != null)
                    {
                        _ = _SaveNewAction(nextAction);
                    }
                }

                // Both flags clear after any successful save; HasNewData is notified together with
                // IsModified.
                IsModified = HasNewData = false;
                if (isModified != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                    OnPropertyChanged(nameof(HasNewData));
                }
            }
            catch (Exception e)
            {
                // Any failure, including the ones rethrown by _SaveNewAction, is logged, shown to
                // the user and reported as false.
                ErrorLogger.Log(ErrorLogger.TimedName("NoahSession_Save"), e);
                SuiteProps.ErrorMessageBox(ExceptionHelper.GetFullMessage(e, "\n\n"));
                return false;
            }

            return true;
        }

        #endregion Public Methods

        #region Private Properties

        [JsonIgnore]
        public NoahData PrivateData => m_noahData;

        #endregion Private Properties

        #region Load

        /// <summary>
        /// Returns true only when this call did the loading; later calls and sessions without an
        /// action return false.
        /// </summary>
        protected override bool Load()
        {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
            // Monitor locks are re-entrant, so the flag set below is what stops property getters
            // reached during loading, such as Guid or Journal, from loading again.
            lock (this)
            {
                if (m_isLoaded != false)
                {
                    return false;
                }

                m_isLoaded = true;

                _ = Database.EnsureConnected();

                // With no action there is nothing to read, and clearing leaves an empty session.
                if (m_noahAction == null)
                {
                    m_dataSets?.Clear();
                    m_noahData.Clear();
                    return false;
                }

                bool isModified = IsModified;

                bool _loadPublic()
                {
                    bool rc;
                    // Private data is used only for the same vendor and a compatible module;
                    // otherwise, or when it fails, the public data is parsed.
                    if (NoahHelper.IsVendorEqual(m_noahAction.ModuleId) && NoahHelper.IsModuleCompatible(m_noahAction.ModuleId))
                    {
                        rc = LoadPrivateData();
                        if (!rc)
                        {
                            rc = LoadPublicData();
                        }
                    }
                    else
                    {
                        rc = LoadPublicData();
                    }

                    return rc;
                }

                _ = _loadPublic();

                if (m_dataSets != null)
                {
                    // Drops null entries, then ties each data set to this session, its read-only
                    // state and change tracking.
                    _ = m_dataSets.RemoveAll(d => d == null);
                    foreach (IDataSet? d in m_dataSets)
                    {
                        d.Session = this;
                        d.IsReadOnly = IsReadOnly;
                        d.PropertyChanged += OnDataSetPropertyChanged;
                    }
                }
                // Loading is not a user change, so both flags are reset.
                HasNewData = false;
                IsModified = false;
                if (isModified != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                }
            }
#pragma warning restore CA2002 // Do not lock on objects with weak identity
            return true;
        }

        private bool LoadPublicData()
        {
            try
            {
                // Starts from empty so that a failed private load leaves no partial data behind.
                m_dataSets.Clear();
                m_noahData.Clear();

                // A null parse result becomes an empty list, so the session loads with no data
                // sets rather than failing.
                List<IDataSet>? dataSets = NoahActionConverter.ParseAction(m_noahAction!, NoahHelper)?.ToList();
                dataSets ??= [];
                if (dataSets != null)
                {
                    m_dataSets.AddRange(dataSets);
                }
                return true;
            }
            catch (Exception e)
            {
                // Parse errors are shown as a warning and logged, and the result is false.
                SuiteProps.WarningMessageBox("Session cannot be loaded:\n" + ExceptionHelper.GetFullMessage(e, "\n"));
                ErrorLogger.Log(ErrorLogger.TimedName("NoahSession_LoadPublicData"), e);
            }

            return false;
        }

        private bool LoadPrivateData()
        {
            // Holding Shift and P while loading skips the private block, so the public data is
            // parsed instead.
            if (KeyboardHelper.IsShiftDown && NativeWindowsHelper.IsAsyncKeyState(VirtualKeyP))
            {
                return false;
            }

            try
            {
                byte[]? privateData = m_noahAction!.GetPrivateData();
                if (privateData == null || privateData.Length == 0)
                {
                    return false;
                }

                // The JSON block carries the Guids and, in SessionData, a backup stream that is
                // restored through LoadBackup.
                _ = m_noahData.Load(privateData);
                if (m_noahData.SessionData != null)
                {
                    using MemoryStream stream = new(m_noahData.SessionData);
                    if (LoadBackup(stream, true))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log(ErrorLogger.TimedName("NoahSession_LoadPrivateData"), e);
            }

            // Any failure clears the journal Guid and the backup bytes; the session Guid is kept.
            m_noahData.Clear();
            return false;
        }

        #endregion Load

        #region Classes
        /// <summary>
        /// JSON container stored in the action's private data.
        /// </summary>
        internal class NoahData
        {
            public NoahData()
            {
                // Each instance starts with a fresh random Guid, which Clear does not reset.
                m_guid = Guid.NewGuid();
            }

            public bool Load(byte[] data)
            {
                Clear();
                // Version is reset to 0 first, so a block without a Version field reads as 0.
                m_version = 0;
                if (!JsonTools.Load(this, data, JsonTools.Flags.DisableBsonReader | JsonTools.Flags.SkipBom))
                {
                    m_sessionData = null;
                    return false;
                }

                return true;
            }

            public void Clear()
            {
                m_sessionData = null;
                m_journalGuid = default;
            }

            [JsonProperty]
            public short Version { get => m_version; private set => m_version = value; }

            [JsonIgnore]
            public byte[] Data
            {
                get
                {
                    // Serializing always stamps CurrentVersion, which is 100.
                    m_version = CurrentVersion;
                    _ = JsonTools.Save(this, out byte[] data);
                    return data;
                }
            }

            public Guid JournalGuid { get => m_journalGuid; set => m_journalGuid = value; }
            public byte[] SessionData { get => m_sessionData; set => m_sessionData = value; }
            public Guid Guid { get => m_guid; set => m_guid = value; }

            private const short CurrentVersion = 100;

            private Guid m_guid;
            private Guid m_journalGuid;
            private byte[]? m_sessionData;
            private short m_version = CurrentVersion;
        }
        #endregion Classes
    }
}

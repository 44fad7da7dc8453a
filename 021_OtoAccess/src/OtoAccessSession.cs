/*
 * A suite session stored as a session record of a patient in the external database, with one test
 * per data set holding the serialized data set, its test id as the name, and the ear side.
 * LoadSessions builds unloaded sessions from a patient's stored records, and Load later
 * deserializes their tests into m_dataSets on demand. Records of an older schema version go
 * through LegacyDataSetConverter, and newer ones are refused. Save creates or reuses the record
 * for the module, writes the data sets through PopulateDataSets, sets name, version and a report
 * from the helper's CreateReport callback, and then saves the record. Tests are matched to data
 * sets by test id and the session's ear side.
 */
using System;
using Newtonsoft.Json;
using Common.Interfaces.Data;
using Common.Data.Common;
using Common.Interfaces.Enums;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Collections.Generic;
using Common.SuiteTools;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Converters;
using ISession = SELDAVEX.Common.DatabaseInterface.ISession;
using IDatabase = SELDAVEX.Common.DatabaseInterface.IDatabase;



namespace OtoAccess
{
    [JsonObject(MemberSerialization.OptOut)]
    internal class OtoAccessSession : BaseSession
    {
        /// <summary>
        /// Load compares the record's MajorVersion against this value: a record at version 1 is
        /// converted as legacy, and one at version 3 is logged and not loaded.
        /// </summary>
        private const int SchemaVersion = 2;
        private ISession m_atlasSession;
        private readonly IDatabase m_database;

        public OtoAccessSession(ModuleId moduleId, Earside earside = Earside.Both, IClient client = null,
            ISession session = null)
            : base(moduleId, earside, client)
        {
            AtlasSession = session;
            // A new Guid is made on every construction, so a session rebuilt from the same record
            // gets a different Guid.
            Guid = Guid.NewGuid();
            if (session != null)
            {
                // Only sessions that wrap a stored record are marked unloaded, so Load fills them
                // on first use.
                m_isLoaded = false;
            }
        }
        [JsonIgnore] public static OtoAccessHelper OtoAccessHelper { get; internal set; }

        [JsonIgnore]
        [CloneIgnore]
        public ISession AtlasSession
        {
            get { return m_atlasSession; }
            set
            {
                if (m_atlasSession == value)
                {
                    return;
                }
                m_atlasSession = value;
                // Attaching a record replaces CreationDate with the record's update or creation
                // date.
                if (m_atlasSession != null)
                {
                    CreationDate = DatabaseDate;
                }
            }
        }

        [CloneIgnore]
        [JsonIgnore]
        public override object DatabaseKey
        {
            get { return m_atlasSession; }
            protected set { m_atlasSession = value as ISession; }
        }

        [JsonIgnore]
        public override DateTime DatabaseDate
        {
            get
            {
                var session = m_atlasSession;
                if (session == null) return new DateTime();
                // The update date wins when it is set. A record created on one day and never
                // updated reports its creation date, and a session without a record reports
                // default(DateTime).
                return session.UpdateDate != new DateTime() ? session.UpdateDate : session.CreateDate;
            }
        }

        public override Guid Guid { get; protected set; }

        [JsonIgnore]
        public override bool IsInDatabase => m_atlasSession != null && m_atlasSession.ModuleId != Guid.Empty;

        [JsonIgnore]
        [CloneIgnore]
        public override IClient Client
        {
            get
            {
                return m_client;
            }
            set
            {
                SetProperty(value, ref m_client);
                if (AtlasSession == null)
                {
                    m_database?.SelectedPatient?.GetInstance<ISession>();
                }
            }
        }

        public override bool Save(bool asNew = false)
        {
            // A read-only session can only be saved as a new record.
            if (IsReadOnly && !asNew)
            {
                return false;
            }
            try
            {
                // The flags are captured so that change notifications fire only when a value
                // actually flips.
                var wasModified = IsModified;
                var hadNewData = HasNewData;

                // The record must exist and carry the right module before PopulateDataSets writes
                // tests into it.
                CreateAtlasSession(ModuleId, asNew);

                CreationDate = DateTime.Now;
                // Marking the session loaded stops a later Load from replacing the in-memory data
                // sets with the stored ones.
                m_isLoaded = true;

                PopulateDataSets(asNew);
                UpdateDescription(true);
                AtlasSession.Name = Description;
                AtlasSession.MajorVersion = SchemaVersion;
                try
                {
                    // A report failure does not stop the save. Only Otoread and ScreenO show a
                    // warning; other modules save silently without a new report.
                    AtlasSession.Report = OtoAccessHelper.CreateReport(ModuleId, null);
                }
                catch (Exception e)
                {
                    switch (ModuleId)
                    {
                        case ModuleId.Otoread:
                        case ModuleId.ScreenO:
                            SuiteProps.WarningMessageBox(e.Message, ModuleId.Convert());
                            break;
                    }
                }
                AtlasSession.Save(true);
                IsModified = HasNewData = false;

                if (wasModified != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                }
                if (hadNewData != HasNewData)
                {
                    OnPropertyChanged(nameof(HasNewData));
                }
                return true;
            }
            catch (Exception e)
            {
                // On failure the flags are left as they were and the description is refreshed; the
                // caller gets false.
                ErrorLogger.Log(ErrorLogger.TimedName("OtoAccessSession.Save"), e);
                SuiteProps.ErrorMessageBox(e.Message);
                UpdateDescription(true);
            }
            return false;
        }

        private void CreateAtlasSession(ModuleId moduleId, bool asNew = false)
        {
            var guid = OtoAccessMapper.GuidFromModuleId(moduleId);
            if (!guid.HasValue)
            {
                // Modules without a mapped GUID cannot be stored; Save catches this exception and
                // reports it.
                throw new ArgumentException($"OtoAccess: Unsupported ModuleId {moduleId}");
            }
            CreateAtlasSession(guid.Value, asNew);
        }

        private void CreateAtlasSession(Guid moduleId, bool asNew = false)
        {
            // A fresh record is requested when none exists or a copy is wanted.
            if (AtlasSession == null || asNew)
            {
                AtlasSession = (Client as OtoAccessClient).AtlasPatient?.GetInstance<ISession>();
            }
            // A record belonging to another module is not overwritten; a new record is made and
            // tagged with this module instead.
            if (!AtlasSession.ModuleId.Equals(moduleId))
            {
                AtlasSession = (Client as OtoAccessClient).AtlasPatient?.GetInstance<ISession>();
                AtlasSession.ModuleId = moduleId;
            }
            AtlasSession.ApplicationId = OtoAccessMapper.ApplicationGuid;
            AtlasSession.MajorVersion = SchemaVersion;
        }

        public static new void LoadSessions(AsyncObservableCollection<Common.Interfaces.Data.ISession> sessions, IPatient altasPatient)
        {
            // The list is rebuilt from scratch and stays empty for a null patient or a patient
            // without records.
            sessions.Clear();
            if (altasPatient?.Sessions == null || !altasPatient.Sessions.Any())
            {
                return;
            }
            foreach (var session in altasPatient.Sessions)
            {
                // Records without tests, and records whose module GUID maps to ModuleId.None, are
                // skipped.
                if (session?.Tests == null || !session.Tests.Any())
                {
                    continue;
                }

                var moduleId = OtoAccessMapper.ModuleIdFromGuid(session.ModuleId);
                if (moduleId == ModuleId.None)
                {
                    continue;
                }
                // The ear side comes from the first test alone and falls back to None when there
                // is no such test.
                var earside = session.Tests.FirstOrDefault()?.EarSideId.FromAtlasEarside() ?? Earside.None;

                var s = new OtoAccessSession(moduleId, earside, session: session);
                if (s != null)
                {
                    sessions.Add(s);
                }
            }
        }
        protected override bool Load()
        {
            lock (this)
            {
                // Only an explicit false triggers loading; null counts as already loaded. The flag
                // is flipped inside the lock so that only one caller proceeds.
                if (m_isLoaded.GetValueOrDefault(true))
                {
                    return false;
                }
                // we do not want to load a sequence in parallell
                m_isLoaded = true;
                if (m_atlasSession == null)
                {
                    m_dataSets.Clear();
                    return false;
                }
            }

            m_dataSets.Clear();
            var wasModified = IsModified;
            // A record with no test list loads as an empty session.
            if (AtlasSession.Tests == null)
            {
                return true;
            }
            if (AtlasSession.MajorVersion > SchemaVersion)
            {
                ErrorLogger.Log("OtoAccess", $"Cannont process session from {AtlasSession.CreateDate} with schema version {AtlasSession.MajorVersion}, software update required");
                return false;
            }
            if (AtlasSession.MajorVersion < SchemaVersion)
            {
                LegacyDataSetConverter.ParseAction(m_dataSets, AtlasSession);
            }
            else
            {
                var tests = AtlasSession.Tests;
                if (tests == null)
                {
                    return true;
                }
                foreach (var atlasTest in tests)
                {
                    var dataSet = LoadDataSet(atlasTest);
                    if (dataSet != null)
                    {
                        m_dataSets.Add(dataSet);
                    }
                }
            }

            // Every loaded data set is bound to this session, takes its read-only state, and is
            // watched for changes.
            foreach (var dataSet in m_dataSets)
            {
                dataSet.Session = this;
                dataSet.IsReadOnly = IsReadOnly;
                dataSet.PropertyChanged += OnDataSetPropertyChanged;
            }

            Description = m_atlasSession.Description;
            // Freshly loaded data counts as unchanged.
            HasNewData = IsModified = false;

            if (wasModified != IsModified)
            {
                OnPropertyChanged(nameof(IsModified));
            }
            return true;
        }
        private void PopulateDataSets(bool asNew)
        {
            try
            {
                // Each data set is matched to an existing test by test id and ear side. Empty data
                // sets, or ones that serialize to no bytes, clear the matching test's data instead
                // of writing.
                foreach (var dataSet in DataSets)
                {
                    var test = AtlasSession.Tests.FirstOrDefault(t => AreMatch(t, dataSet));

                    // Is there a dataset, does it have data?
                    if (dataSet == null || !dataSet.HasData)
                    {
                        if (test != null)
                        {
                            test.Data = null;
                        }
                        // No data, then next
                        continue;
                    }
                    var binary = BaseSession.ToBinary(dataSet, true);
                    if (binary == null || binary.Length == 0)
                    {
                        // No data, then next
                        if (test != null)
                        {
                            test.Data = null;
                        }
                        continue;
                    }

                    // skapa ett testobjekt
                    if (test == null)
                    {
                        test = AtlasSession.GetInstance<ITest>();
                    }

                    // The name stores the TestId so that ToTestId can map it back in AreMatch and
                    // LoadDataSet.
                    test.Name = dataSet.TestId.ToString();
                    test.EarSideId = Earside.ToAtlasEarside();

                    // fyll med data
                    test.Data = binary;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccess", e);
                // Serialization errors are logged and rethrown so that Save reports the failure
                // and returns false.
                throw;
            }

            // remove old test that do not match
            var tests = AtlasSession.Tests.Where(at => !DataSets.Any(t => AreMatch(at, t)));
            foreach (var test in tests)
            {
                test.Data = null;
            }
        }

        private IDataSet LoadDataSet(ITest atlasTest)
        {
            if (atlasTest?.Data == null)
            {
                return null;
            }

            try
            {
                // The data set type is chosen from the test name; tests whose names give no data
                // set are skipped.
                var dataSet = DatasetFactory.CreateDataSet(atlasTest.Name.ToTestId(), this);
                if (dataSet == null)
                {
                    return null;
                }

                if (!FromBinary(dataSet, atlasTest.Data, true))
                {
                    return null;
                }

                // A freshly deserialized data set counts as unchanged.
                dataSet.HasNewData = dataSet.IsModified = false;
                return dataSet;
            }
            catch (Exception e)
            {
                // A failure in one test is logged and warned about, and returns null, so the other
                // tests still load.
                ErrorLogger.Log(e.Source, e);
                SuiteProps.WarningMessageBox(e.Message);
            }
            return null;
        }

        public override object Clone()
        {
            // The copy is built without a record, so it gains one only when it is saved.
            var session = new OtoAccessSession(ModuleId, Earside, Client);
            CloneTo(session);
            return session;
        }

        private bool AreMatch(ITest atlasTest, IDataSet dataSet)
        {
            // The ear side is compared with the session's Earside rather than the data set's, so
            // all tests of a session share one ear side.
            return atlasTest.Name.ToTestId() == dataSet.TestId && atlasTest.EarSideId == Earside.ToAtlasEarside();
        }
    }
}

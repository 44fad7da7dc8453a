/*
 * Persists one measurement session as a Session row plus one Test row per data set, storing each
 * data set in binary form. m_sessionID holds the row key, and IsInDatabase, Save, LoadData and
 * Unlink all read it. LoadSessions builds sessions for a patient from their stored metadata only,
 * and a session created this way is marked not loaded. Load then fetches its data sets on first
 * use, and Save calls Load first so the stored tests are in memory before they are rewritten.
 * Unlink deletes the row, relies on the cascade to remove its tests, and detaches the object from
 * its client.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

#endregion

namespace Common.Data.SQLExpress
{
    public class SQLExpressSession : BaseSession
    {
        #region Construction

        /// <summary>
        /// Written to Session.MajorVersion on save; LoadDataSet refuses data whose stored version
        /// is higher than this.
        /// </summary>
        private const int DataVersion = 1;

        //-------------------------------------------------------------------------------
        public SQLExpressSession(ModuleId moduleId, Earside earside = Earside.Both, IClient client = null, int? sessionID = null) : base(moduleId, earside, client)
        {
            Guid = Guid.NewGuid();
            if (sessionID.HasValue)
            {
                m_sessionID = sessionID;
                m_isLoaded = false;
            }
        }

        //-------------------------------------------------------------------------------
        public SQLExpressSession()
        {
            Guid = Guid.NewGuid();
        } //public SQLExpressSession()

        #endregion Construction

        #region Properties

        //-------------------------------------------------------------------------------
        internal int? m_sessionID = null; // the primary key of the session in the database

        [CloneIgnore]
        [JsonIgnore]
        public override object DatabaseKey
        {
            get => m_sessionID;
            // A value that is not a boxed int (for example a boxed long) becomes null, which makes
            // IsInDatabase false.
            protected set => m_sessionID = value as int?;
        }


        [JsonIgnore] public override bool IsInDatabase => m_sessionID.HasValue;

        /// <summary>
        /// Produces 14 digits ordered year, month, day, hour, minute, second, which fits the
        /// MaxLength(14) date columns.
        /// </summary>
        private const string TimeFormat = "yyyyMMddHHmmss";

        #endregion Properties

        #region GUID

        //-------------------------------------------------------------------------------
        public override Guid Guid { get; protected set; }



        #endregion GUID

        #region Cloning

        //-------------------------------------------------------------------------------
        public override object Clone()
        {
            // The parameterless constructor gives the clone a fresh Guid, and CloneTo copies the
            // remaining state.
            var clone = new SQLExpressSession();

            CloneTo(clone);

            return clone;
        } //public override object Clone()

        #endregion Cloning

        #region Saving

        //-------------------------------------------------------------------------------
        private void PopulateDataSets(EfSession sqlSession)
        {
            // Data sets without data produce no row, so an empty data set is dropped from the
            // database on the next save.
            foreach (var dataset in DataSets)
            {
                if (!dataset.HasData) continue;

                var data = ToBinary(dataset);

                var test = new EfTest();
                // Requires the session's identity key, so for a new session it may run only after
                // the first SaveChanges.
                test.SessionId = m_sessionID.Value;
                test.Data = data;

                // The enum name is stored here and parsed back with Enum.Parse in LoadData, so
                // renaming a TestId member makes older rows unreadable.
                test.TestName = dataset.TestId.ToString();
                test.EarSideId = (int)Earside;

                sqlSession.Tests.Add(test);
            }
        }

        //-------------------------------------------------------------------------------
        public override bool Save(bool asNew = false)
        {
            // A read-only database makes Save report failure without touching anything.
            if (DatabaseManager.Database.IsReadOnly)
                return false;

            // Pulls any stored data sets into memory first; otherwise the rewrite below would
            // replace the stored tests with an empty list.
            Load();
            // Clearing the key sends the save down the insert path, giving a separate copy in a
            // new row.
            if (asNew) m_sessionID = null;

            try
            {
                CreationDate = DatabaseDate = DateTime.Now;

                using var context = new SelviTixDbContext();

                // Marks the session loaded so a later Load does not reload data sets and overwrite
                // in-memory changes.
                m_isLoaded = true;
                UpdateDescription();

                if (!m_sessionID.HasValue)
                {
                    var newSession = new EfSession();
                    // The client must already be saved, because its DatabaseKey is unboxed
                    // straight to an int.
                    newSession.PatientId = (int)Client.DatabaseKey;
                    newSession.ModuleId = ModuleId.GetGuidFromEnum();
                    newSession.EarSideId = (int)Earside;
                    newSession.MajorVersion = DataVersion;

                    newSession.CreateDate = DatabaseDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
                    newSession.SessionDescription = Description;

                    context.Sessions.Add(newSession);
                    // The first SaveChanges assigns the identity Id, which the tests need as their
                    // SessionId.
                    context.SaveChanges();

                    m_sessionID = newSession.Id;
                    PopulateDataSets(newSession);
                    context.SaveChanges();
                }
                else
                {
                    var sqlNode = context.Sessions.FirstOrDefault(x => x.Id == m_sessionID);
                    if (sqlNode != null)
                    {
                        sqlNode.UpdateDate = DatabaseDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
                        sqlNode.SessionDescription = Description;
                        sqlNode.MajorVersion = DataVersion;

                        // The list is copied first because removing tests while enumerating the
                        // navigation collection would modify it during iteration.
                        var list = sqlNode.Tests.ToList();
                        foreach (var item in list) context.Tests.Remove(item);

                        // Old test rows are deleted and fresh ones added, and the single
                        // SaveChanges below applies both.
                        PopulateDataSets(sqlNode);
                    }

                    context.SaveChanges();
                }

                HasNewData = IsModified = false;
                return true;

            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ErrorLogger.TimedName("SQLSession_Save"), ex);
                SuiteProps.ErrorMessageBox(ex.Message, null);
            }

            return false;
        } //public override bool Save(bool asNew = false)

        #endregion Saving

        #region Load

        //-------------------------------------------------------------------------------
        protected override bool Load()
        {
            // A null or true flag means there is nothing to fetch, so only sessions created with a
            // database id and not yet loaded go on.
            if (m_isLoaded.GetValueOrDefault(true)) return false;

            m_isLoaded = true;
            DataSets.Clear();

            // Now load data sets
            LoadData();
            return true;
        }

        //-------------------------------------------------------------------------------
        internal static void LoadSessions(SQLExpressClient client, int? patientID, AsyncObservableCollection<ISession> sessions)
        {
            // An unsaved patient cannot have sessions.
            if (patientID == null) return;
            try
            {
                // Notifications are held back while sessions are added, so observers are not
                // updated once per inserted session.
                using (new SuppressCollectionNotifications(sessions))
                using (var context = new SelviTixDbContext())
                {
                    var listSession = context.Sessions.Where(x => x.PatientId == patientID);

                    if (listSession == null) return;

                    foreach (var sqlSession in listSession)
                    {
                        var moduleId = sqlSession.ModuleId.Value.GetEnumFromGUID();
                        // A null ModuleIds list means no filter; otherwise sessions of modules
                        // outside the list are skipped.
                        if (DatabaseManager.ModuleIds != null && !DatabaseManager.ModuleIds.Contains(moduleId)) continue;

                        Earside earside;

                        if (!moduleId.IsSingleSessionPerEarside())
                        {
                            // The session's own ear side wins; if it is missing, the first test
                            // row that has one is used, and if none does, the ear side is None.
                            int? earSideID = sqlSession.EarSideId;
                            if (!earSideID.HasValue)
                                earSideID = context.Tests.Where(s => s.SessionId == sqlSession.Id)
                                    .Select(t => t.EarSideId)
                                    .FirstOrDefault(id => id != null);

                            earside = earSideID.HasValue
                                ? earSideID.Value.ToEarside()
                                : Earside.None;
                        }
                        else
                        {
                            earside = Earside.Both;
                        }

                        var session =
                            new SQLExpressSession(moduleId, earside, client, sqlSession.Id);

                        DateTime date;
                        // UpdateDate is tried first, so a session that has been resaved shows its
                        // last save time; a row whose dates cannot be parsed keeps the default
                        // dates.
                        if (DateTime.TryParseExact(sqlSession.UpdateDate, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            session.CreationDate = session.DatabaseDate = date;
                        else if (DateTime.TryParseExact(sqlSession.CreateDate, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            session.CreationDate = session.DatabaseDate = date;

                        session.Description = sqlSession.SessionDescription;

                        // Inserting at index 0 places each new session in front, so the list ends
                        // up in reverse query order.
                        sessions.Insert(0, session);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ex.GetFullMessage("\n\n"), null);
            }
        } //internal static void LoadSessions(...)

        //-------------------------------------------------------------------------------
        private void LoadData()
        {
            try
            {
                // An unsaved session has no stored tests, so the method returns without raising
                // property changes.
                if (!m_sessionID.HasValue) return;

                using var context = new SelviTixDbContext();
                var listTest = context.Tests.Where(t => t.SessionId == m_sessionID);

                foreach (var test in listTest)
                {
                    var dbKey = test.Id;

                    // Enum.Parse throws on an unknown test name, and the catch below then stops
                    // the remaining rows from loading.
                    var dataSet = DatasetFactory.CreateDataSet((TestId)Enum.Parse(typeof(TestId), test.TestName), this, dbKey);

                    if (LoadDataSet(dataSet, test))
                        Add(dataSet, true);
                }

                OnPropertyChanged("HasData");
                OnPropertyChanged("HasNewData");
                // Adding the loaded data sets counts as a change, so the flag is reset to show the
                // session matches the database.
                IsModified = false;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ex.GetFullMessage("\n\n"), null);
            }
        } //private void LoadData()

        //-------------------------------------------------------------------------------
        private static bool LoadDataSet(IDataSet dataSet, EfTest test)
        {
            if (test == null || dataSet == null) return false;
            ((BaseDataSet)dataSet).DatabaseKey = Convert.ToInt64(test.Id);

            // The data version stored with the session is compared with DataVersion; data from a
            // newer version is rejected, and a session stored without one counts as current.
            var dataVersion = test.Session?.MajorVersion ?? DataVersion;
            // Example: with DataVersion 1, a session saved with MajorVersion 2 is skipped, while a
            // null version counts as 1 and loads.
            if (dataVersion > DataVersion) return false;

            try
            {
                if (!FromBinary(dataSet, test.Data)) return false;

                // Freshly read data matches the database, so both change flags are cleared.
                dataSet.HasNewData = dataSet.IsModified = false;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ErrorLogger.ToErrorString(ex) ?? "");
                SuiteProps.ErrorMessageBox(ex.Message, null);
                return false;
            }

            return true;
        } //private static bool LoadDataSet(IDataSet dataSet, EfTest test)

        #endregion Load

        #region Deleting

        //-------------------------------------------------------------------------------
        public override void Unlink()
        {
            using (var context = new SelviTixDbContext())
            {
                if (m_sessionID.HasValue)
                {
                    var sqlNode = context.Sessions.FirstOrDefault(x => x.Id == m_sessionID);
                    if (sqlNode != null)
                    {
                        context.Sessions.Remove(sqlNode);

                        context.SaveChanges();
                    }
                }

                // The client and key are cleared even when there was no row to delete, so the
                // object always ends up detached.
                Client = null;
                DatabaseKey = null;
            }
        } //public override void Unlink()

        #endregion Deleting
    }
}

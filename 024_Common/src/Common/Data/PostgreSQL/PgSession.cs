/*
 * Stores a test session and its datasets in PostgreSQL: a session row with description and dates,
 * plus one test row per dataset holding the bytes from ToBinary. Loading is lazy; a session built
 * with a key starts with m_isLoaded false, and the first Load fills DataSets through LoadData.
 * Save loads first. Then, in one transaction, it inserts or updates the session row, deletes its
 * old test rows and writes new ones, restoring the previous key if anything fails. LoadSessions
 * builds the session list for a patient, and Unlink removes the tests and then the session row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using Common.Data.Common;
using Common.Data.PostgreSQL.Entities;
using Common.Interfaces.Data;
using Common.Data.PostgreSQL.Internal;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.PostgreSQL
{
    public class PgSession : BaseSession
    {
        #region Private fields

        /// <summary>
        /// Key of the session row; null until the first successful save and again after Unlink.
        /// DatabaseKey and IsInDatabase both read it.
        /// </summary>
        internal int? m_sessionID;
        private DateTime? _createdDate;
        private int? _patientId;
        private DateTime? _updatedDate;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Passing sessionID marks the session as stored but not yet loaded, so the first Load
        /// reads its tests; otherwise m_isLoaded is left as the base class sets it.
        /// </summary>
        public PgSession(ModuleId moduleId, Earside earside = Earside.Both, IClient client = null,
                         int? sessionID = null) : base(moduleId, earside, client)
        {
            Guid = System.Guid.NewGuid();

            if (sessionID != null)
            {
                m_sessionID = (int?)sessionID;
                m_isLoaded = false;
            }
        }

        public PgSession() { Guid = System.Guid.NewGuid(); }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Returns the key of the session in the Postgresql database. May be <b>null</b> if not in the database yet.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public override object DatabaseKey
        {
            get => m_sessionID;
            // A value that is not an int becomes null through the as-cast, which marks the session
            // as not in the database.
            protected set => m_sessionID = value as int?;
        }

        /// <summary>
        /// Returns true if this instance is stired in the database with key <see cref="DatabaseKey"/>
        /// </summary>
        [JsonIgnore]
        public override bool IsInDatabase => m_sessionID != null;

        /// <summary>
        /// Returns a unique session id
        /// </summary>
        public override Guid Guid { get; protected set; }

        #endregion Public properties

        /// <summary>
        /// Sets the database date. This date is also used for an a new session when saved to the database.
        /// </summary>
        /// <param name="dateTime"></param>
        public void SetDatabaseDate(DateTime dateTime) { DatabaseDate = dateTime; }

        /// <summary>
        /// Gets the date when this session was saved to the database for the first time
        /// </summary>
        public DateTime? CreatedDate
        {
            get => _createdDate;
            set => SetProperty(value, ref _createdDate);
        }

        /// <summary>
        /// Gets or sets the patient this session belongs to.
        /// </summary>
        public int? PatientId
        {
            get => _patientId;
            set => SetProperty(value, ref _patientId);
        }

        /// <summary>
        /// Gets the date when this session was last saved to the database.
        /// </summary>
        public DateTime? UpdatedDate
        {
            get => _updatedDate;
            set => SetProperty(value, ref _updatedDate);
        }

        #region Public methodes

        /// <summary>
        /// Loads session and testdata with key <see cref="DatabaseKey"/> from the database.
        /// </summary>
        /// <returns>Returns true if file was loaded successfully, otherwise returns false. </returns>
        protected override bool Load()
        {
            // A null or true m_isLoaded both mean there is nothing to read. The flag is set before
            // loading, so a failed LoadData is not attempted again.
            if (m_isLoaded ?? true)
            {
                return false;
            }

            m_isLoaded = true;

            // Clearing first keeps the stored datasets from being added next to ones already in
            // memory.
            DataSets.Clear();
            LoadData();
            return true;
        }

        /// <summary>
        /// Saves session and all datasets to database.
        /// </summary>
        /// <returns>Returns true if all data was saved successfully, otherwise returns false.</returns>
        public override bool Save(bool asNew = false)
        {
            // A read-only database makes Save return false without touching the session.
            if (DatabaseManager.Database.IsReadOnly)
            {
                return false;
            }

            // Loading first puts a not-yet-loaded session's stored tests into DataSets; the update
            // branch deletes all test rows and rewrites only what DataSets holds.
            Load();
            if (asNew)
            {
                // Clearing the key sends the save through the insert branch, so the session is
                // written as a new row and the old row stays.
                m_sessionID = null;
            }

            DbContextTransaction transaction = null;
            PgLargeData largeData = null;
            // Kept for the catch block; for example, a failed asNew save of session 12 resets
            // m_sessionID from the newly generated Id back to 12.
            int? savedSessionID = m_sessionID;

            try
            {
                DatabaseDate = CreationDate = DateTime.Now;
                using PgDbContext context = new PgDbContext();
                context.Connection.Open();
                // Every insert, delete and update below runs in this transaction, so a rollback
                // leaves the stored session as it was.
                transaction = context.Database.BeginTransaction();
                m_isLoaded = true;

                UpdateDescription(true);

                if (m_sessionID == null)
                {
                    var pgSession = PgMapper.ToDBSession(this);
                    context.Sessions.Add(pgSession);
                    // This first SaveChanges yields the generated session Id, which
                    // PopulateDataSets writes as SessionId on each test row.
                    context.SaveChanges();
                    m_sessionID = pgSession.Id;
                    PopulateDataSets(context, pgSession, ref largeData);
                    context.SaveChanges();
                }
                else
                {
                    var pgSession = context.Sessions.FirstOrDefault(s => s.Id == m_sessionID);
                    // If the row no longer exists, no tests are written, yet the transaction still
                    // commits and Save returns true.
                    if (pgSession != null)
                    {
                        pgSession.UpdatedDate = PgMapper.FromDateTime(DatabaseDate);
                        pgSession.Description = Description;
                        // Old test rows and their large objects are removed, and every dataset
                        // with data is written again, instead of matching tests one by one.
                        UnlinkTests(context, pgSession);
                        PopulateDataSets(context, pgSession, ref largeData);
                    }

                    context.SaveChanges();
                }

                HasNewData = IsModified = false;
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the error is logged, the transaction rolled back, the previous key
                // restored and the message shown; execution then reaches return false.
                ErrorLogger.Log(ErrorLogger.TimedName("PostgresSQL.SaveSession"), ex);
                transaction?.Rollback();
                m_sessionID = savedSessionID;
                transaction?.Dispose();
                SuiteProps.ErrorMessageBox(ex.Message);
            }
            finally
            {
                transaction?.Dispose();
                largeData?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Populates the datasets of the session and saves them to the database
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="dbSession">The session to populate</param>
        /// <param name="largeData">Large data</param>
        private void PopulateDataSets(PgDbContext context, PgDbSession dbSession, ref PgLargeData largeData)
        {
            // Datasets without data get no test row, so after an update they are no longer stored
            // for this session.
            foreach (IDataSet dataset in DataSets)
            {
                if (dataset.HasData)
                {
                    var test = new PgDbTest();
                    // Both Save branches set m_sessionID before calling here, so this cast has a
                    // value.
                    test.SessionId = (int)m_sessionID;
                    test.TestId = dataset.TestId.ToString();
                    test.Earside = (int)Earside;

                    byte[] data = ToBinary(dataset);

                    // A null serialization result throws, which makes Save roll back the whole
                    // transaction.
                    test.Data = data ?? throw new Exception("Failed to save test data, try again");
                    dbSession.Tests.Add(test);
                }
            }
        }

        /// <summary>
        /// Loads the session from the database
        /// </summary>
        /// <param name="client">The client the session belongs to.</param>
        /// <param name="sessions">The list of sessions the session belongs to.</param>
        internal static void LoadSessions(PgPatient client, AsyncObservableCollection<ISession> sessions)
        {
            // A patient without a database key has no stored sessions to read.
            if (client.DatabaseKey == null)
            {
                return;
            }

            try
            {
                using var _ = new SuppressCollectionNotifications(sessions, true);
                using var context = new PgDbContext();
                var dbEntities = context.Sessions.Where(x => x.PatientId == (int)client.DatabaseKey);

                if (dbEntities == null)
                {
                    return;
                }

                foreach (var dbSession in dbEntities)
                {
                    // ModuleId is first parsed as an enum name; if that fails, the stored module
                    // GUID is used to find the enum value.
                    if (!Enum.TryParse(dbSession.ModuleId, out ModuleId moduleId)) {
                        moduleId = ModuleIdExtensions.GetEnumFromGUID(dbSession.ModuleGuid);
                    }

                    // A null ModuleIds list admits every module; otherwise only sessions of the
                    // listed modules are added.
                    if (DatabaseManager.ModuleIds == null || DatabaseManager.ModuleIds.Contains(moduleId)) {
                        var session = PgMapper.ToSession(dbSession, client);
                        // Inserting each session at index 0 puts the collection in the reverse of
                        // the query's order.
                        sessions.Insert(0, session);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(ex));
            }
        }
#endregion

        #region Private methodes

        /// <summary>
        /// Sets the dataset's key to the test row Id before deserializing. It returns false for
        /// null input, failed FromBinary or an exception, and shows the message only for the
        /// exception.
        /// </summary>
        private static bool LoadDataSet(PgDbContext context, IDataSet dataSet, PgDbTest test, ref PgLargeData largeData)
        {
            if (test == null || dataSet == null)
            {
                return false;
            }

            (dataSet as BaseDataSet).DatabaseKey = test.Id;

            try
            {
                if (!FromBinary(dataSet, test.Data))
                {
                    return false;
                }

                // A freshly read dataset matches its stored row, so both change flags are cleared.
                dataSet.HasNewData = dataSet.IsModified = false;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ex.ToErrorString());
                SuiteProps.ErrorMessageBox(ex.Message);
                return false;
            }

            return true;
        }

        private void LoadData()
        {
            PgLargeData largeData = null;

            try
            {
                if (m_sessionID == null)
                {
                    return;
                }

                using (PgDbContext context = new PgDbContext())
                {
                    foreach (PgDbTest test in context.Tests.Where(t => t.SessionId == m_sessionID))
                    {
                        var testId = test.Id;
                        // The TestId column holds the enum name written via ToString in
                        // PopulateDataSets. An unknown name makes Enum.Parse throw, which ends the
                        // loop in the catch below.
                        IDataSet dataSet = DatasetFactory.CreateDataSet((TestId)Enum.Parse(typeof(TestId), test.TestId), this, testId);

                        if (LoadDataSet(context, dataSet, test, ref largeData))
                        {
                            // Only datasets that loaded fully are added; a failed one is skipped
                            // and the remaining tests still load.
                            Add(dataSet, true);
                        }
                    }

                    // Change notices are raised once after all additions, and IsModified is reset
                    // so that adding stored datasets does not mark the session as edited.
                    OnPropertyChanged("HasData");
                    OnPropertyChanged("HasNewData");
                    IsModified = false;
                }

                return;
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ExceptionHelper.GetFullMessage(ex));
            }
            finally
            {
                largeData?.Dispose();
            }
            return;
        }

        /// <summary>
        /// Marks every test row of the session for removal; the removals reach the database at the
        /// caller's next SaveChanges. A PgLargeData helper is created only when a row with large
        /// data is found, and it is disposed at the end.
        /// </summary>
        internal static void UnlinkTests(PgDbContext context, PgDbSession dbSession)
        {
            PgLargeData largeData = null;

            try
            {
                var tests = context.Tests.Where(t => t.SessionId == dbSession.Id);
                if (tests == null)
                {
                    return;
                }

                foreach (var t in tests)
                {
                    if (t.LargeData != null)
                    {
                        largeData ??= new PgLargeData();
                        largeData.Delete((uint)t.LargeData);
                        // The reference is cleared after the object is deleted, so the row no
                        // longer points to it.
                        t.LargeData = null;
                    }

                    context.Tests.Remove(t);
                }
            }
            finally
            {
                largeData?.Dispose();
            }

            return;
        }

        internal static void Unlink(PgDbContext context, PgDbSession dbSession)
        {
            // The tests and their large data are removed first, then the session row.
            UnlinkTests(context, dbSession);
            context.Sessions.Remove(dbSession);
            // One SaveChanges writes the test removals and the session removal together.
            context.SaveChanges();
            return;
        }


        /// <summary>
        /// Unlinks the session with all tests from the database.
        /// </summary>
        public override void Unlink()
        {
            // A session that was never saved has nothing to remove.
            if (m_sessionID == null)
            {
                return;
            }

            PgLargeData largeData = null;

            try
            {
                using (PgDbContext context = new PgDbContext())
                {
                    var dbSession = context.Sessions.FirstOrDefault(x => x.Id == m_sessionID);
                    if (dbSession != null)
                    {
                        Unlink(context, dbSession);
                    }
                }
            }
            finally
            {
                largeData?.Dispose();
            }

            // The key is cleared even when no row was found, so the session afterwards counts as
            // not in the database.
            m_sessionID = null;
        }
#endregion

        #region Overrides

        public override object Clone()
        {
            // The parameterless constructor gives the clone its own new Guid; CloneTo then fills
            // it from this instance, and DatabaseKey is marked CloneIgnore.
            var clone = new PgSession();
            CloneTo(clone);
            return clone;
        }
        #endregion
    }
}

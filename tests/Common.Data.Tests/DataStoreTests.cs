/*
 * Integration tests of the SQLite store behind the static DatabaseManager. Clients, sessions with
 * VNG, Hit and Rem data sets, and journals are saved and then read back through a newly connected
 * database on the same file, so each check sees what went through a new connection. Each test
 * instance gets its own temporary directory, which Dispose removes after disconnecting and
 * clearing the static database. The last test covers BackupHelper, which writes unsaved sessions
 * to backup files in the background and restores them as new data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Data.SQLite;
using Common.Data.Vng;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using VNGCore.Models;
using Tests.Shared;
using Xunit;

// DatabaseManager is static: the tests that use it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Data.Tests
{
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// A new directory for each test instance, so one test never sees the store.db file of
        /// another.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));

        public DataStoreTests() => Directory.CreateDirectory(m_dir);

        /// <summary>
        /// The static database is disconnected and cleared so no later test finds this test's
        /// connection; then the directory is deleted with everything in it.
        /// </summary>
        public void Dispose()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Builds a VNG gaze data set with one eye sample per argument. The left eye's X is the
        /// argument and its Y is always 2, so a recording read back is recognised by its X values.
        /// </summary>
        private static VngTestDataSet Recording(params float[] leftX)
        {
            var data = new VngTestData { MetadataJson = "{\"test\":1}" };
            foreach (var x in leftX)
                data.Original.EyesList.Add(new EyesData { Left = new EyeData(x, 2f) });
            var dataSet = new VngTestDataSet(TestId.VngGaze);
            dataSet.ReplaceData(data);
            return dataSet;
        }

        /// <summary>
        /// Each call disconnects the database that DatabaseManager holds and connects a new one on
        /// the same file. What a test asserts afterwards therefore comes through a new connection,
        /// not from the objects the test built.
        /// </summary>
        private SQLiteDatabase Open()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            var database = new SQLiteDatabase(Path.Combine(m_dir, "store.db"));
            Assert.Equal(ConnectionResult.Success, database.Connect());
            return database;
        }

        /// <summary>
        /// Opens the store with one saved client selected in DatabaseManager, which the session and
        /// journal tests below rely on.
        /// </summary>
        private SQLiteDatabase OpenWithClient(out IClient client)
        {
            var database = Open();
            client = database.CreateClient();
            Assert.True(client.Save());
            Assert.True(DatabaseManager.SelectClient(client));
            return database;
        }

        [Fact]
        public void SessionWithDataSetsIsStoredAndReadBackThroughTheSQLiteStore()
        {
            var database = Open();
            var client = (SQLiteClient)database.CreateClient();
            client.LastName = "Doe";
            Assert.True(client.Save());
            Assert.True(DatabaseManager.SelectClient(client));

            var session = database.CreateSession(ModuleId.VNG, Earside.Both);
            session.Add(Recording(1f, 3f));
            Assert.True(session.Save());
            session.Add(Recording(5f));
            Assert.True(session.Save()); // an update rewrites the tests, it adds none twice
            // After the save the session has no unsaved data, even though a recording was added
            // after the first save.
            Assert.False(session.HasNewData);

            database = Open();
            // The store holds exactly one client; Single throws otherwise, so this also checks
            // that no duplicate client was written.
            var stored = database.Single();
            Assert.Equal("Doe", stored.LastName);
            Assert.Equal(client.Guid, stored.Guid);
            var storedSession = stored.Sessions.Single();
            Assert.Equal(session.Guid, storedSession.Guid);
            Assert.Equal(ModuleId.VNG, storedSession.ModuleId);
            // Recordings come back in no promised order, hence Contains instead of a positional
            // comparison. Two recordings, X 1,3 and X 5, show that the second save neither lost
            // nor doubled one.
            var recordings = storedSession.Cast<VngTestDataSet>().Select(d => d.Data.Original.EyesList.Select(e => e.Left.X).ToArray()).ToList();
            Assert.Equal(2, recordings.Count);
            Assert.Contains(recordings, r => r.SequenceEqual(new[] { 1f, 3f }));
            Assert.Contains(recordings, r => r.SequenceEqual(new[] { 5f }));
            Assert.All(storedSession, d => Assert.Equal(TestId.VngGaze, d.TestId));
            Assert.False(storedSession.IsModified);

            // Each removal is checked through a new connection: first the session, which leaves
            // the client with none, then the client, which leaves the store empty.
            stored.Remove(storedSession);
            Assert.Empty(Open().Single().Sessions);
            database = Open();
            database.Remove(database.Single());
            Assert.Empty(Open());
        }

        [Fact]
        public void SavingAStoredSessionWhoseTestsWereNotReadKeepsThem()
        {
            var database = OpenWithClient(out _);
            var session = database.CreateSession(ModuleId.VNG, Earside.Both);
            session.Add(Recording(4f));
            Assert.True(session.Save());

            // Saves the session as read, without enumerating its data sets; the next open must
            // still find the recording with X 4.
            Assert.True(Open().Single().Sessions.Single().Save());

            var recording = (VngTestDataSet)Open().Single().Sessions.Single().Single();
            Assert.Equal(new[] { 4f }, recording.Data.Original.EyesList.Select(e => e.Left.X));
        }

        [Fact]
        public void HitAndRemSessionsAreStoredAndReadBackThroughTheSQLiteStore()
        {
            var database = OpenWithClient(out var client);

            var hit = database.CreateSession(ModuleId.Hit, Earside.Left);
            var hitData = new HitDataSet(TestId.FrequencyResponse) { RTG = 1.23456 };
            hitData.Add(new FrequencyResponseCurveData(new[] { new ProbePoint(1000, 60, 95.5) }, 200, 5000));
            hit.Add(hitData);
            var rem = database.CreateSession(ModuleId.Rem, Earside.Right);
            var remData = new ReXrDataSet(TestId.REAR);
            var curve = new RemCurveData();
            curve.Conditions.SignalLevel = 65.4321;
            curve.SetPoints(new[] { new ProbePoint(2000, 65, 80.25) });
            remData.Add(curve);
            rem.Add(remData);
            DatabaseManager.SetSession(hit);
            DatabaseManager.SetSession(rem);
            // Both sessions, each registered by SetSession, are saved in one call through
            // DatabaseManager.
            Assert.True(DatabaseManager.Save(false));

            var sessions = Open().Single().Sessions;
            var storedHit = (HitDataSet)sessions.Single(s => s.ModuleId == ModuleId.Hit).Single();
            // The test expects stored doubles rounded to two decimals: 1.23456 reads back as 1.23
            // and 65.4321 as 65.43, while 95.5 and 80.25 come back unchanged.
            Assert.Equal(1.23, storedHit.RTG);
            Assert.Equal(95.5, ((FrequencyResponseCurveData)storedHit.Single()).Points.Single().Output);
            var storedCurve = ((ReXrDataSet)sessions.Single(s => s.ModuleId == ModuleId.Rem).Single()).Single();
            Assert.Equal(65.43, storedCurve.Conditions.SignalLevel);
            Assert.Equal(80.25, storedCurve.Points.Single().Output);
        }

        // The reference test gain keeps only its gain in the ear's data set: that is data to save.
        [Fact]
        public void AReferenceTestGainAloneEnablesSaveAndIsStored()
        {
            var database = OpenWithClient(out _);
            var hit = database.CreateSession(ModuleId.Hit, Earside.Right);
            var rtg = new HitDataSet(TestId.ReferenceTestGain);
            hit.Add(rtg);
            DatabaseManager.SetSession(hit);
            // A reference test gain data set with no curve and no gain set gives nothing to save
            // yet; setting the gain alone turns CanSave on.
            Assert.False(DatabaseManager.CanSave);

            rtg.RTG = 33.2;
            Assert.True(DatabaseManager.CanSave);
            Assert.True(DatabaseManager.Save(false));

            var stored = (HitDataSet)Open().Single().Sessions.Single().Single();
            Assert.Equal((TestId.ReferenceTestGain, 33.2), (stored.TestId, stored.RTG));
        }

        [Fact]
        public void SavedNewSessionIsListedUnderItsClientAtOnce()
        {
            var database = OpenWithClient(out var client);
            Assert.Empty(client.Sessions);

            var session = database.CreateSession(ModuleId.VNG, Earside.Both);
            session.Add(Recording(2f));
            DatabaseManager.SetSession(session);
            Assert.True(DatabaseManager.Save(false));
            // Right after the save, the client's list holds the saved session itself, not a copy
            // loaded later.
            Assert.Same(session, client.Sessions.Single());
            Assert.True(DatabaseManager.Save(true)); // stored again as new: still one entry for it
            Assert.Single(client.Sessions);

            Assert.True(DatabaseManager.SelectClient(client)); // the selected client is accepted again
            // Selecting again leaves the DatabaseManager session list holding the same instance.
            Assert.Same(session, DatabaseManager.Sessions.Single());
        }

        [Fact]
        public void JournalIsStoredAndReadBackThroughTheSQLiteStore()
        {
            var database = OpenWithClient(out var client);
            Assert.True(DatabaseManager.IsJournalSupported);
            var journal = DatabaseManager.Journal;
            Assert.NotNull(journal);
            journal.TextData = new byte[] { 1, 2, 3 };
            journal.Save();
            // Saving adds the journal itself to its client's list at once.
            Assert.Same(journal, client.Journals.Single());

            var stored = Open().Single().Journals.Single();
            Assert.Equal(journal.Guid, stored.Guid);
            Assert.Equal(new byte[] { 1, 2, 3 }, stored.TextData);
            Assert.False(stored.IsReadOnly); // written today
        }

        [Fact]
        public void AJournalOnlyEditEnablesSaveAndIsStored()
        {
            var database = OpenWithClient(out var client);
            var journal = DatabaseManager.Journal;
            journal.TextData = new byte[] { 4, 5 };
            journal.SelectModule(ModuleId.Aud);
            // Setting the text and the module directly does not count as new data; only the
            // TextChanged call below does.
            Assert.False(DatabaseManager.CanSave);
            var raised = new List<string>();
            // The event is static, so this handler collects every property name raised from here
            // on.
            DatabaseManager.DatabaseManagerPropertyChanged += (s, e) => raised.Add(e.PropertyName);

            journal.TextChanged(); // the editor's text box reports the edit
            Assert.Contains(nameof(DatabaseManager.HasNewData), raised);
            Assert.True(DatabaseManager.CanSave);
            Assert.True(DatabaseManager.Save(false));
            Assert.False(DatabaseManager.HasNewData);

            Assert.Equal(journal.Guid, Open().Single().Journals.Single().Guid);
        }

        [Fact]
        public void CrashBackupRestoresTheUnsavedSessionsAsNewData()
        {
            // Registers a configuration with an encryptor and a decryptor transform, both made
            // from one password under the names the backup helper's configuration uses, before the
            // helper is created.
            var configuration = Fake<IConfiguration>.Create(new Dictionary<string, object>
            {
                ["EncryptorTransform"] = SuiteProps.CreateCryptoTransform("pw", true),
                ["DecryptorTransform"] = SuiteProps.CreateCryptoTransform("pw", false),
            });
            SuiteProps.Register<IConfiguration>(configuration);
            var database = Open();
            var client = database.CreateClient();
            Assert.True(client.Save());
            DatabaseManager.SelectClient(client);

            // The helper watches this collection. It backs up the sessions in it and, as the end
            // of the test shows, deletes a session's file when that session is removed.
            var sessions = new AsyncObservableCollection<ISession>();
            var saved = database.CreateSession(ModuleId.VNG, Earside.Both);
            saved.Add(Recording(7f));
            // Only the first session is saved; the second keeps its two recordings unsaved.
            Assert.True(saved.Save());
            var unsaved = database.CreateSession(ModuleId.Vo, Earside.Left);
            unsaved.Add(Recording(8f, 9f));
            sessions.Add(saved);
            sessions.Add(unsaved);

            var helper = new BackupHelper(sessions, "crash", m_dir);
            helper.Backup();
            // A backup file name joins the prefix, module and ear side: crash, Vo and Left give
            // crash.Vo.Left.bak.
            var file = Path.Combine(m_dir, "crash.Vo.Left.bak");
            // Backup writes in the background, so the test polls for the file up to 100 times at
            // 50 ms each, about five seconds, before asserting.
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(file));
            Assert.False(File.Exists(Path.Combine(m_dir, "crash.VNG.Both.bak"))); // nothing unsaved in it

            var restored = new AsyncObservableCollection<ISession>();
            // LoadBackup fills the given collection and returns true; only the unsaved session
            // comes back.
            Assert.True(helper.LoadBackup(restored));
            var session = restored.Single();
            Assert.Equal(ModuleId.Vo, session.ModuleId);
            Assert.Equal(Earside.Left, session.Earside);
            var dataSet = (VngTestDataSet)session.Single();
            Assert.Equal(new[] { 8f, 9f }, dataSet.Data.Original.EyesList.Select(e => e.Left.X));
            // The restored data set points back to the restored session, and the session counts as
            // new data, so it can be saved again.
            Assert.Same(session, dataSet.Session);
            Assert.True(session.HasNewData);

            sessions.Remove(unsaved); // a closed session's backup goes
            Assert.False(File.Exists(file));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.SQLite;
using Common.Data.Vng;
using Common.Interfaces.Configuration;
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
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));

        public DataStoreTests() => Directory.CreateDirectory(m_dir);

        public void Dispose()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            Directory.Delete(m_dir, true);
        }

        private static VngTestDataSet Recording(params float[] leftX)
        {
            var data = new VngTestData { MetadataJson = "{\"test\":1}" };
            foreach (var x in leftX)
                data.Original.EyesList.Add(new EyesData { Left = new EyeData(x, 2f) });
            var dataSet = new VngTestDataSet(TestId.VngGaze);
            dataSet.ReplaceData(data);
            return dataSet;
        }

        private SQLiteDatabase Open()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            var database = new SQLiteDatabase(Path.Combine(m_dir, "store.db"));
            Assert.Equal(ConnectionResult.Success, database.Connect());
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
            Assert.False(session.HasNewData);

            database = Open();
            var stored = database.Single();
            Assert.Equal("Doe", stored.LastName);
            Assert.Equal(client.Guid, stored.Guid);
            var storedSession = stored.Sessions.Single();
            Assert.Equal(session.Guid, storedSession.Guid);
            Assert.Equal(ModuleId.VNG, storedSession.ModuleId);
            var recordings = storedSession.Cast<VngTestDataSet>().Select(d => d.Data.Original.EyesList.Select(e => e.Left.X).ToArray()).ToList();
            Assert.Equal(2, recordings.Count);
            Assert.Contains(recordings, r => r.SequenceEqual(new[] { 1f, 3f }));
            Assert.Contains(recordings, r => r.SequenceEqual(new[] { 5f }));
            Assert.All(storedSession, d => Assert.Equal(TestId.VngGaze, d.TestId));
            Assert.False(storedSession.IsModified);

            stored.Remove(storedSession);
            Assert.Empty(Open().Single().Sessions);
            database = Open();
            database.Remove(database.Single());
            Assert.Empty(Open());
        }

        [Fact]
        public void CrashBackupRestoresTheUnsavedSessionsAsNewData()
        {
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

            var sessions = new AsyncObservableCollection<ISession>();
            var saved = database.CreateSession(ModuleId.VNG, Earside.Both);
            saved.Add(Recording(7f));
            Assert.True(saved.Save());
            var unsaved = database.CreateSession(ModuleId.Vo, Earside.Left);
            unsaved.Add(Recording(8f, 9f));
            sessions.Add(saved);
            sessions.Add(unsaved);

            var helper = new BackupHelper(sessions, "crash", m_dir);
            helper.Backup();
            var file = Path.Combine(m_dir, "crash.Vo.Left.bak");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(file));
            Assert.False(File.Exists(Path.Combine(m_dir, "crash.VNG.Both.bak"))); // nothing unsaved in it

            var restored = new AsyncObservableCollection<ISession>();
            Assert.True(helper.LoadBackup(restored));
            var session = restored.Single();
            Assert.Equal(ModuleId.Vo, session.ModuleId);
            Assert.Equal(Earside.Left, session.Earside);
            var dataSet = (VngTestDataSet)session.Single();
            Assert.Equal(new[] { 8f, 9f }, dataSet.Data.Original.EyesList.Select(e => e.Left.X));
            Assert.Same(session, dataSet.Session);
            Assert.True(session.HasNewData);

            sessions.Remove(unsaved); // a closed session's backup goes
            Assert.False(File.Exists(file));
        }
    }
}

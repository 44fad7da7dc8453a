/*
 * Stores a measured tymp curve through the static DatabaseManager into a temporary SQLite file,
 * then reads it back over a new connection. Each test instance has its own file. Dispose
 * disconnects and clears the static database before deleting the file, so no connection is left on
 * it and later tests don't find this database.
 */
using System;
using System.IO;
using System.Linq;
using Common.Data.Common;
using Common.Data.Impedance.Tympanometry;
using Common.Data.SQLite;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.ImpModule.ViewModels.Tymp;
using Moq;
using Xunit;

namespace Modules.ImpModule.Tests
{
    public class TympStoreTests : IDisposable
    {
        private readonly string m_path = Path.Combine(Path.GetTempPath(), "imp-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            File.Delete(m_path);
        }

        private SQLiteDatabase Open()
        {
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            var database = new SQLiteDatabase(m_path);
            Assert.Equal(ConnectionResult.Success, database.Connect());
            return database;
        }

        // The module's Save is enabled by DatabaseManager.CanSave and stores as the host's SaveSessions does.
        [Fact]
        public void AMeasuredCurveEnablesTheModulesSave_WhichStoresItForTheClient()
        {
            var database = Open();
            var client = database.CreateClient();
            // The client is saved and selected before any data arrives, so sessions get a client
            // to belong to.
            Assert.True(client.Save());
            Assert.True(DatabaseManager.SelectClient(client));
            var controller = new Mock<IModuleController>();
            controller.Setup(c => c.Sessions).Returns(DatabaseManager.Sessions);
            controller.Setup(c => c.Database).Returns(database);
            var tymp = new TympTestViewModel(controller.Object, null);
            // With no measured data there is nothing to save.
            Assert.False(DatabaseManager.CanSave);

            tymp.NewDataAvailable(Earside.Right, new TympCurveData { Compliance = 0.8 });
            Assert.True(DatabaseManager.CanSave);
            Assert.True(DatabaseManager.Sessions.Single().HasNewData); // what HearingBI caches and -autosave writes
            // A successful save clears the unsaved state, so CanSave goes back to false.
            Assert.True(DatabaseManager.Save(false));
            Assert.False(DatabaseManager.CanSave);

            // The reopened database enumerates its clients; the single one holds the single
            // impedance session written above.
            var session = Open().Single().Sessions.Single();
            Assert.Equal((ModuleId.Impedance, Earside.Right), (session.ModuleId, session.Earside));
            Assert.Equal(0.8, ((TympDataSet)session.Single()).Single().Compliance);
        }
    }
}

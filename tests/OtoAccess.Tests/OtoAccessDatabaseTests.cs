/*
 * Checks the adapter over the practice database library, whose interfaces are mocked with Moq. A
 * connection is refused when no user is logged on. A patient is read as a client whose sessions
 * keep only the modules the suite knows, with the ear side taken from each session's test.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using IA.Database.AtlasDatabase;
using Moq;
using SELDAVEX.Common.DatabaseInterface;
using Xunit;
using AtlasSession = SELDAVEX.Common.DatabaseInterface.ISession;
using PracticeDatabase = SELDAVEX.Common.DatabaseInterface.IDatabase;

namespace OtoAccess.Tests
{
    public class OtoAccessDatabaseTests
    {
        /// <summary>
        /// Builds a stored session for a module id that holds one Audiometry test with the given
        /// numeric ear side.
        /// </summary>
        private static AtlasSession StoredSession(Guid module, int atlasEarside) =>
            Mock.Of<AtlasSession>(s => s.ModuleId == module && s.Tests == new[] { Mock.Of<ITest>(t => t.Name == "Audiometry" && t.EarSideId == atlasEarside) });

        [Fact]
        public void ConnectIsRefusedWithoutALoggedOnUser()
        {
            // The mock reports itself connected, and every other member keeps Moq's default, so no
            // user is logged on.
            AtlasDatabase.Instance = Mock.Of<PracticeDatabase>(d => d.IsConnected);
            Assert.Equal(ConnectionResult.NotRegistered, new OtoAccessHelper().CreateDatabase().Connect());
            // A refused connect leaves no database registered with the manager.
            Assert.Null(DatabaseManager.Database);
        }

        [Fact]
        public void PatientOfThePracticeDatabaseIsReadAsClientWithItsSessions()
        {
            var patient = Mock.Of<IPatient>(p => p.FirstName == "Ada" && p.LastName == "Byron" && p.Gender == Gender.Female
                && p.Sessions == new[]
                {
                    StoredSession(KnownModuleGUIDs.Aud, 3),
                    StoredSession(KnownModuleGUIDs.Hit, 1),
                    StoredSession(Guid.NewGuid(), 2), // a module this suite doesn't know
                });

            IClient client = new OtoAccessClient(patient);

            Assert.Equal(("Ada", "Byron", Gender.Female), (client.FirstName, client.LastName, client.Gender));
            // Ear side 3 reads as Right and 1 as None, and the session of the unknown module is
            // dropped.
            Assert.Equal(new[] { (ModuleId.Aud, Earside.Right), (ModuleId.Hit, Earside.None) },
                client.Sessions.Select(s => (s.ModuleId, s.Earside)));
        }
    }
}

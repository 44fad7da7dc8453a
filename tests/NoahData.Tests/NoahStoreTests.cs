/*
 * Saves a hearing-instrument session and a VNG session through the Noah store and reads them back
 * through a second connection. The module is registered with the Noah API under the same vendor
 * id, module id and name that the helper uses to create the database, and a fake patient
 * installation receives the saved actions. The static database and the installation are cleared at
 * the end so that later tests start without them.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Vng;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Tests.Shared;
using VNGCore.Models;
using Xunit;

namespace NoahData.Tests
{
    public class NoahStoreTests
    {
        private static IDatabase Connect()
        {
            // Uses the same ids and name as the registration in the test. Connect must report
            // Success before the database is used.
            var database = new Noah.NoahHelper { VendorId = 7, ModuleId = 3, ModuleName = "Studio" }.CreateDatabase();
            Assert.Equal(ConnectionResult.Success, database.Connect());
            return database;
        }

        [Fact]
        public void SessionsAreStoredAsNoahActionsAndReadBack()
        {
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["NoahVendorId"] = (short)7 });
            var patient = new Patient();
            ModuleAPI.Installation = new NoahProperties { CurrentPatient = patient };
            Assert.True(ModuleAPI.RegisterModule(7, 3, "Studio"));
            try
            {
                var database = Connect();
                var hit = database.CreateSession(ModuleId.Hit, Earside.Right);
                // RTG 12.5 is the one value of this set checked after the read.
                hit.Add(new HitDataSet(TestId.FrequencyResponse) { RTG = 12.5 });
                var vng = database.CreateSession(ModuleId.VNG, Earside.Both);
                var recording = new VngTestData();
                // One eye sample whose left-eye X is 4, checked after the read.
                recording.Original.EyesList.Add(new EyesData { Left = new EyeData(4f, 2f) });
                var vngData = new VngTestDataSet(TestId.VngGaze);
                vngData.ReplaceData(recording);
                vng.Add(vngData);
                // Both saves must succeed before the patient's current session holds their
                // actions.
                Assert.True(hit.Save());
                Assert.True(vng.Save());

                var hitAction = patient.CurrentSession.Actions.Single(a => a.DataType.Code == 6); // HIT, right ear
                // The action's public data is UTF-8 XML text that names the hearing-instrument
                // test element.
                Assert.Contains("HearingInstrumentTest", System.Text.Encoding.UTF8.GetString(hitAction.GetPublicData()));

                // A new connection reads the client's sessions back from the store rather than
                // from the session objects saved above.
                var sessions = Connect().SelectedClient.Sessions;
                var storedHit = sessions.Single(s => s.ModuleId == ModuleId.Hit);
                Assert.Equal(Earside.Right, storedHit.Earside);
                Assert.Equal(12.5, ((HitDataSet)storedHit.Single()).RTG);
                var storedVng = sessions.Single(s => s.ModuleId == ModuleId.VNG);
                Assert.Equal(Earside.Both, storedVng.Earside);
                Assert.Equal(4f, ((VngTestDataSet)storedVng.Single()).Data.Original.EyesList.Single().Left.X);
            }
            finally
            {
                // Both are static, so clearing them keeps this database and the fake installation
                // out of other tests.
                DatabaseManager.Database = null;
                ModuleAPI.Installation = null;
            }
        }
    }
}

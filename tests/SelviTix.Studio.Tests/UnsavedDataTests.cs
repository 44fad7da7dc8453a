/*
 * Runs the host's unsaved-data check against a real SQLite store in a temporary folder. The store
 * holds two saved clients, and the selected client has an open session with one unsaved frequency
 * response point. A mocked dialog answers the save question with Cancel, then Yes, and the test
 * checks what switching clients and closing the program do under each answer.
 */
using System;
using System.IO;
using System.Linq;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.SQLite;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Moq;
using Seldavex.MvvmTools.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shared;
using Xunit;

namespace SelviTix.Studio.Tests
{
    public class UnsavedDataTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, named with a GUID of 32 hex
        /// digits, so runs don't share a store.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "StudioUnsaved_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit calls this after each test. The store is disconnected before its folder is
        /// deleted, and the static registrations are undone so later tests start without them.
        /// </summary>
        public void Dispose()
        {
            SuiteProps.UnRegister<IDialogHelper>();
            SuiteProps.Configuration = null;
            (DatabaseManager.Database as SQLiteDatabase)?.Disconnect();
            DatabaseManager.Database = null;
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void CancellingTheSaveQuestionKeepsTheProgramOpenAndTheClient_WithTheUnsavedResults()
        {
            Directory.CreateDirectory(m_dir);
            // A rooted program key keeps the host's data folder in the test's folder.
            SuiteProps.Configuration = new ConfigurationNS.Configuration(Path.Combine(m_dir, "Studio"), typeof(UnsavedDataTests).Assembly) { InstallPath = m_dir };
            // The host is a bare MainViewModel that has only its configuration and session file
            // set.
            var host = StudioHost.Create(SuiteProps.Configuration);
            var database = host.ConnectDatabase();
            var client = database.CreateClient();
            var other = database.CreateClient();
            Assert.True(client.Save() && other.Save());
            Assert.True(DatabaseManager.SelectClient(client));
            var session = database.CreateSession(ModuleId.Hit, Earside.Left);
            var dataSet = new HitDataSet(TestId.FrequencyResponse);
            dataSet.Add(new FrequencyResponseCurveData(new[] { new ProbePoint(4000, 60, 95.5) }, 200, 5000));
            session.Add(dataSet);
            DatabaseManager.SetSession(session);

            // The user's answer to the save question.
            var answer = ButtonType.CancelClose;
            var dialog = new Mock<IDialogHelper>();
            // The answer is read each time the dialog shows, so reassigning it later changes what
            // the following calls return.
            dialog.Setup(d => d.ShowDialog(It.IsAny<IDialogViewModel>())).Returns(() => answer);
            SuiteProps.Register<IDialogHelper>(dialog.Object);

            Assert.False(DatabaseManager.SelectClient(other));
            Assert.False(host.CloseApplication());
            Assert.False(host.CloseApplication());
            // One question for the refused client switch, and one for each of the two close
            // attempts.
            dialog.Verify(d => d.ShowDialog(It.IsAny<IDialogViewModel>()), Times.Exactly(3));
            Assert.Same(client, DatabaseManager.SelectedClient);
            Assert.Same(session, DatabaseManager.Sessions.Single());
            Assert.True(session.HasNewData);
            // While the data is unsaved, the client's stored sessions stay empty.
            Assert.Empty(client.Sessions);

            // Yes saves, then the other client is taken; with all saved, Save & Exit goes on.
            answer = ButtonType.YesOkAndNew;
            Assert.True(DatabaseManager.SelectClient(other));
            Assert.Same(other, DatabaseManager.SelectedClient);
            // The client's one stored session now holds the one data set, and its curve's single
            // point carries the 4000 Hz put in above.
            Assert.Equal(4000, ((FrequencyResponseCurveData)((HitDataSet)client.Sessions.Single().Single()).Single()).Points.Single().Frequency);
            Assert.True(host.SaveSessions(false));
        }
    }
}

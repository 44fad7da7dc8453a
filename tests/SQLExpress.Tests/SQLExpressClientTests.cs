using Common.Data.SQLExpress;
using Common.Interfaces.Enums;
using Xunit;

namespace SQLExpress.Tests
{
    public class SQLExpressClientTests
    {
        [Fact]
        public void NewClientTakesASession()
        {
            var client = new SQLExpressDB().CreateClient();
            var session = new SQLExpressSession(ModuleId.Aud, Earside.Both, client);

            client.Add(session);

            Assert.Same(session, Assert.Single(client.Sessions));
            Assert.Same(client, session.Client);
        }

        [Fact]
        public void RemovedJournalLeavesTheJournals()
        {
            var client = new SQLExpressDB().CreateClient();
            var journal = new SQLExpressJournal(client);
            client.Journals.Add(journal);

            client.Remove(journal);

            Assert.Empty(client.Journals);
        }
    }
}

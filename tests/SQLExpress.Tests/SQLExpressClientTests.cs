/*
 * Checks the SQL Express client in three ways. Adding a session links client and session both
 * ways, and removing a journal empties the journal list. A patient row with a missing create date
 * or an unparsable birthdate still yields its other fields.
 */
using System;
using Common.Data.SQLExpress;
using Common.Data.SQLExpress.EF;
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

        [Fact]
        public void PatientRowWithAMissingOrMalformedDateIsReadWhole()
        {
            // The stored dates use a yyyyMMddHHmmss form. One row lacks CreateDate, and the other
            // has a dash-separated birthdate that doesn't match that form.
            var noCreateDate = new SQLExpressClient(new EfPatient { Id = 1, Gender = 1, Birthdate = "19800102000000", LastName = "Lee" });
            var badBirthdate = new SQLExpressClient(new EfPatient { Id = 2, Gender = 1, CreateDate = "20240301120000", Birthdate = "1980-01-02", LastName = "Lee" });

            Assert.Equal("Lee", noCreateDate.LastName);
            Assert.Equal(new DateTime(1980, 1, 2), noCreateDate.DateOfBirth);
            Assert.Equal("Lee", badBirthdate.LastName);
            Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0), badBirthdate.CreatedDate);
            // The unparsable birthdate comes back as null instead of failing the whole row.
            Assert.Null(badBirthdate.DateOfBirth);
        }
    }
}

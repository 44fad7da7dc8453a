/*
 * Checks that the PostgreSQL `ConnectionStringBuilder` builds its string from the suite's
 * PostgreSQL settings. It reaches them through an `IConfiguration` mock registered with
 * `SuiteProps`, whose settings manager returns the test's `SuiteSettings` object. Editing that
 * same object after the first read must change the next string.
 */
using Common.Config.Suite;
using Common.Data.PostgreSQL.Internal;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Moq;
using Npgsql;
using Xunit;

namespace PostgreSQL.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void ConnectionFollowsTheSuitePostgreSQLSettings()
        {
            var suite = new SuiteSettings();
            var settings = suite.DatabaseSettings.PostgreSQLSettings;
            settings.UserName = "selvitix"; // integrated security is refused by Npgsql under Mono
            settings.SSLMode = PostgreSQLSSLMode.Require;
            // LINQ-to-Mocks builds a configuration whose
            // `SettingsManager.GetSetting<SuiteSettings>()` returns `suite`, so later edits to
            // `settings` are seen by the builder.
            SuiteProps.Register<IConfiguration>(Mock.Of<IConfiguration>(c => c.SettingsManager == Mock.Of<ISettingsManager>(m => m.GetSetting<SuiteSettings>() == suite)));

            // Parsing the result back through `NpgsqlConnectionStringBuilder` checks each field,
            // independent of key order or spelling in the text.
            var local = new NpgsqlConnectionStringBuilder(ConnectionStringBuilder.ConnectionString);
            // Host, port and database are not set by the test, so they come from a default
            // `SuiteSettings`.
            Assert.Equal("localhost", local.Host);
            Assert.Equal(5432, local.Port);
            Assert.Equal("SelviTixDB", local.Database);
            Assert.Equal("selvitix", local.Username);
            Assert.Equal(SslMode.Require, local.SslMode);

            settings.ConnectAddress = "db"; // an edited setting rebuilds the cached string
            settings.ConnectPort = 5433;
            // The builder is read again with no new registration; only the settings object
            // changed.
            var edited = new NpgsqlConnectionStringBuilder(ConnectionStringBuilder.ConnectionString);
            Assert.Equal("db", edited.Host);
            Assert.Equal(5433, edited.Port);
        }
    }
}

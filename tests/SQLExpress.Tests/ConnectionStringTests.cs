/*
 * Checks that the SQL Server `ConnectionStringBuilder` takes its data source and login from the
 * suite's database settings, reached through a mocked `IConfiguration` registered with
 * `SuiteProps`. Setting a user name on the same settings object afterwards must switch the next
 * string from Windows login to SQL login.
 */
using System.Data.SqlClient;
using Common.Config.Suite;
using Common.Data.SQLExpress;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace SQLExpress.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void ConnectionFollowsTheSuiteDatabaseSettings()
        {
            var suite = new SuiteSettings();
            suite.DatabaseSettings.SqlConnectAddress = @"db\SQLEXPRESS";
            // The mock hands the builder this very `suite` object, so later edits to it are what
            // the second read picks up.
            SuiteProps.Register<IConfiguration>(Mock.Of<IConfiguration>(c => c.SettingsManager == Mock.Of<ISettingsManager>(m => m.GetSetting<SuiteSettings>() == suite)));

            var windowsLogin = new SqlConnectionStringBuilder(ConnectionStringBuilder.ConnectionString);
            Assert.Equal(@"db\SQLEXPRESS", windowsLogin.DataSource);
            Assert.Equal("SelviTixDB", windowsLogin.InitialCatalog);
            // With no `SqlUserName` set, the string uses integrated (Windows) security; the
            // catalog `SelviTixDB` comes from the default settings.
            Assert.True(windowsLogin.IntegratedSecurity);

            suite.DatabaseSettings.SqlUserName = "sa"; // an edited setting rebuilds the cached string
            var sqlLogin = new SqlConnectionStringBuilder(ConnectionStringBuilder.ConnectionString);
            // Once a user name is set, integrated security is off and the name becomes the user
            // id.
            Assert.False(sqlLogin.IntegratedSecurity);
            Assert.Equal("sa", sqlLogin.UserID);
        }
    }
}

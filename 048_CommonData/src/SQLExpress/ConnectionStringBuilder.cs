/*
 * Builds an Entity Framework connection string from the suite's database settings, which are
 * resolved through the service provider on each call. Null catalog, server or provider settings
 * fall back to fixed defaults, and a null user name switches to Windows integrated security.
 */
using Common.Config.Suite;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Services;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace Common.Data.SQLExpress
{
    public class ConnectionStringBuilder
    {
        public static string Construct()
        {
            DatabaseSettings settings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<SuiteSettings>().DatabaseSettings;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                InitialCatalog = settings.SqlCatalog ?? "SelviTixDB",
                DataSource = settings.SqlConnectAddress ?? "localhost\\SQLEXPRESS",
                IntegratedSecurity = settings.SqlUserName == null,
                MultipleActiveResultSets = true
            };
            // Credentials are set only when a user name exists, which matches IntegratedSecurity
            // being false; a null password becomes an empty string.
            if(settings.SqlUserName != null)
            {
                builder.UserID = settings.SqlUserName;
                builder.Password = settings.SqlPassword ?? "";
            }

            // The metadata names the conceptual, storage and mapping resources of the model
            // embedded in the assembly, and the SQL connection string built above becomes the
            // provider connection string.
            var entityBuilder = new EntityConnectionStringBuilder
            {
                Provider = settings.SqlProvider ?? "System.Data.SqlClient",
                ProviderConnectionString = builder.ToString(),
                Metadata = @"res://*/SQLExpress.EF.SelviTixDB.csdl|
                     res://*/SQLExpress.EF.SelviTixDB.ssdl|
                     res://*/SQLExpress.EF.SelviTixDB.msl"
            };
            
            return entityBuilder.ToString();
        }
    }
}

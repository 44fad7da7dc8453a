/*
 * Probes for, connects to, validates and creates a SQL Server Express store whose driver assembly
 * is loaded by name at run time. The probe checks the registry for a SQL Server instance and then
 * looks for the driver DLL. The other methods each load the SQLExpressDB type by reflection and
 * then either return a result, return the failure, or log and rethrow. IsCatalogMissing interprets
 * the exception that ValidateConnection returns.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Reflection;
using Common.Interfaces.Data;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Microsoft.Win32;

namespace SelviTix.Studio.Services
{
     public class SQLExpressControl
    {
        private const string AssemblyName = "SQLExpress";
        private const string ClassName = "Common.Data.SQLExpress.SQLExpressDB";

        public static bool IsServiceAvailable(IConfiguration configuration)
        {
            // First check if it's made install in the first place
            bool CheckRegistry()
            {
                // Reads only the registry view that matches the operating system's bitness.
                var registryType = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryType);
                using var key = machine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
                // The loop returns on the first value name, so the check is true as soon as the
                // instance-names key holds any value.
                if (key != null && key.GetValueNames().Length > 0)
                {
                    var versions = key.GetValueNames();
                    foreach (var version in versions)
                    {
                        return true;
                    }
                }

                return false;
            }

            try
            {
                // If already connected to SQLExpress, then service is available
                if (Common.Data.Common.DatabaseManager.Database?.DatabaseType == Common.Interfaces.Enums.DatabaseType.SQLExpress &&
                    Common.Data.Common.DatabaseManager.Database.IsConnected)
                {
                    return true;
                }

                // The registry check runs first, then the driver DLL check, and both must pass.
                // Any exception, such as a denied registry read, falls to the catch and yields
                // false.
                var available = CheckRegistry();

                if (available)
                {
                    available = File.Exists(Path.Combine(configuration.InstallPath, "SQLExpress.dll"));
                }
                return available;
            }
            catch (Exception)
            {

            }

            // Reached only after an exception was caught.
            return false;
        }

        // Connect to database
        public static IDatabase Connect()
        {
            try
            {
                // Load the assembly if necessary
                Type classType = Assembly.Load(AssemblyName).GetType(ClassName);
                if (classType == null)
                    throw new Exception("Cannot load " + ClassName + " from " + AssemblyName);

                // Make sure the database exists
                if (!Convert.ToBoolean(classType?.GetProperty("Exists", BindingFlags.Static | BindingFlags.Public)?.GetValue(null) ?? false))
                    throw new Exception("SelviTix Studio Database doesn't exist");

                // Create an instance of SQLExpressDB
                IDatabase database = Activator.CreateInstance(classType) as IDatabase ??
                    throw new Exception("Activator failed for type " + classType.FullName);

                // Connect to the database.
                if (database.Connect() == Common.Interfaces.Data.ConnectionResult.Success)
                {
                    return database;
                }
            }
            catch (Exception exception)
            {
                // Logged through the two-argument overload, as ValidateConnection does;
                // InitializeDatabase uses the flagged overload.
                ErrorLogger.Log(AssemblyName, exception);
            }

            return null;
        }

        // Connect to database
        public static async Task<Exception> ValidateConnection()
        {
            try
            {
                // Load the assembly if necessary
                Type classType = Assembly.Load(AssemblyName).GetType(ClassName);
                if (classType == null)
                    throw new Exception("Cannot load " + ClassName + " from " + AssemblyName);

                // Create an instance of SQLExpressDB
                IDatabase database = Activator.CreateInstance(classType) as IDatabase ??
                    throw new Exception("Activator failed for type " + classType.FullName);

                // The database's own verdict is returned as it is. Only thrown exceptions are
                // logged and handed back.
                return await database.ValidateConnection();
            }
            catch (Exception exception)
            {
                ErrorLogger.Log(AssemblyName, exception);
                return exception;
            }
        }

        /// <summary>
        /// True when the connection check failed only for want of the catalog: the store reports
        /// that with the SQL state 3D000 (invalid catalog name) as the error's HResult.
        /// </summary>
        public static bool IsCatalogMissing(Exception exception) => exception?.HResult == 0x3D000;

        // Initialize database
        public static void InitializeDatabase()
        {
            try
            {
                // Load the assembly if necessary
                Type classType = Assembly.Load(AssemblyName).GetType(ClassName);
                if (classType == null)
                    throw new Exception("Cannot load " + ClassName + " from " + AssemblyName);

                // Create an instance of SQLExpressDB
                if (Activator.CreateInstance(classType) as IDatabase == null)
                    throw new Exception("Activator failed for type " + classType.FullName);

                SuiteProps.StartWaitCursor();
                // A missing CreateCatalog makes Invoke throw on null. That failure, like any
                // other, is logged and rethrown to the caller.
                classType?.GetMethod("CreateCatalog", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
            }
            catch (Exception exception)
            {
                ErrorLogger.Log(true, AssemblyName, exception);
                throw;
            }
        }
    }
}

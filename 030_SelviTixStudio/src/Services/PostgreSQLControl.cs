/*
 * Probes for, connects to, validates and creates a PostgreSQL store whose driver assembly is
 * loaded by name at run time. Each operation except the probe loads the PgDatabase type by
 * reflection. IsServiceAvailable decides whether the store can be offered, and Connect returns a
 * connected database or null. ValidateConnection hands back the failure instead of throwing, and
 * IsCatalogMissing reads that failure. InitializeDatabaseAsync creates the catalog.
 * IsRegistryInstalled backs the probe by looking for an installed server.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Reflection;
using Common.Interfaces.Data;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Microsoft.Win32;

namespace SelviTix.Studio.Services
{
     public class PostgreSQLControl
    {
        private const string AssemblyName = "PostgreSQL";
        private const string ClassName = "Common.Data.PostgreSQL.PgDatabase";

        /// <summary>
        /// Never throws: any failure while probing is reported as not available.
        /// </summary>
        public static bool IsServiceAvailable(IConfiguration configuration)
        {
            try
            {
                // If already connected to PostgreSQL, then service is available
                if (Common.Data.Common.DatabaseManager.Database?.DatabaseType == Common.Interfaces.Enums.DatabaseType.PostgreSQL &&
                    Common.Data.Common.DatabaseManager.Database.IsConnected)
                {
                    return true;
                }

                // The driver DLL in the install folder must be present first; without it the
                // registry and service checks are skipped.
                var available = File.Exists(Path.Combine(configuration.InstallPath, "PostgreSQL.dll"));
                if (available)
                {
                    // Either a PostgreSQL install recorded in the registry, or any Windows service
                    // whose name or display name contains postgres in any letter case, is enough.
                    available = IsRegistryInstalled() || ServiceController.GetServices().Any(service => service.ServiceName.IndexOf("postgres", StringComparison.OrdinalIgnoreCase) >= 0
                                                                                                         || service.DisplayName.IndexOf("postgres", StringComparison.OrdinalIgnoreCase) >= 0);
                }

                return available;
            }
            catch (Exception)
            {
                return false;
            }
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

                // Create an instance of PgDatabase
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
                ErrorLogger.Log(true, AssemblyName, exception);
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

                // Create an instance of PgDatabase
                IDatabase database = Activator.CreateInstance(classType) as IDatabase ??
                    throw new Exception("Activator failed for type " + classType.FullName);

                // Whatever the database's own check returns is passed back. Only a thrown
                // exception, such as a failed assembly load, is logged and returned here.
                return await database.ValidateConnection();
            }
            catch (Exception exception)
            {
                ErrorLogger.Log(AssemblyName, exception);
                return exception;
            }
        }

        /// <summary>
        /// True when the connection check failed only for want of the catalog: the server answers
        /// with the SQL state 3D000 (invalid catalog name), read by name as the driver isn't referenced.
        /// </summary>
        public static bool IsCatalogMissing(Exception exception) =>
            exception?.GetType().GetProperty("SqlState")?.GetValue(exception) as string == "3D000";

        // Initialize database
        public static void InitializeDatabaseAsync()
        {
            try
            {
                // Load the assembly if necessary
                Type classType = Assembly.Load(AssemblyName).GetType(ClassName);
                if (classType == null)
                    throw new Exception("Cannot load " + ClassName + " from " + AssemblyName);

                // Create an instance of PgDatabase
                if (Activator.CreateInstance(classType) as IDatabase == null)
                    throw new Exception("Activator failed for type " + classType.FullName);

                SuiteProps.StartWaitCursor();
                // This runs synchronously despite the method's name. If CreateCatalog is not
                // found, GetMethod yields null and Invoke throws, and that exception is logged and
                // rethrown like any other.
                classType?.GetMethod("CreateCatalog", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
            }
            catch (Exception exception)
            {
                ErrorLogger.Log(true, AssemblyName, exception);
                // Unlike Connect, failures reach the caller after logging.
                throw;
            }
        }

        /// <summary>
        /// Looks in both the 64-bit and 32-bit machine registry views for a PostgreSQL
        /// Installations or Services key.
        /// </summary>
        internal static bool IsRegistryInstalled()
        {
            try
            {
                var registryKeys = new[]{@"SOFTWARE\PostgreSQL\Installations", @"SOFTWARE\PostgreSQL\Services"};
                var views = new[]{RegistryView.Registry64, RegistryView.Registry32};
                foreach (var view in views)
                {
                    using var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                    foreach (var key in registryKeys)
                    {
                        using var installKey = machine.OpenSubKey(key);
                        // A key counts only when it has at least one subkey; an empty key counts
                        // as not installed.
                        if (installKey != null && installKey.GetSubKeyNames().Length > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                // Any registry access error, such as denied permission, counts as not installed.
                return false;
            }

        }

    }
}

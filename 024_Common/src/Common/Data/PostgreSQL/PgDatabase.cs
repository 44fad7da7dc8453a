/*
 * Exposes a PostgreSQL catalog as the application's patient store. Connect opens a context and
 * reads the single admin row, migrating when the row is missing or its version is older than
 * PgDbAdmin.CurrentVersion. It then loads every patient into an in-memory list, and only when that
 * load succeeds does it register itself as DatabaseManager.Database and set IsConnected. Additions
 * and removals go through that list and raise CollectionChanged with the item's index.
 * SelectedClient changes only through SelectClient, which first asks CanSwitchClientFunc. Static
 * helpers check whether the catalog exists, create it with its admin row, and test a connection
 * string without pooling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Common;
using Common.Data.PostgreSQL.Entities;
using Common.Data.PostgreSQL.Internal;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Npgsql;

namespace Common.Data.PostgreSQL
{
    internal class PgDatabase : PropertyChangeHelper, IDatabase, ILocalDatabase
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Npgsql Timeout in seconds, used only when testing a connection string, so an unreachable
        /// host gives up after 30 seconds.
        /// </summary>
        private const int ValidateConnectionTimeoutSeconds = 30;

        /// <summary>
        /// Checks against the saved connection string. Any error is logged and reported as false,
        /// so callers cannot tell an unreachable server from a missing catalog.
        /// </summary>
        public static bool Exists
        {
            get
            {
                try
                {
                    return CatalogExists(ConnectionString);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("PostgreSQL", ex);
                    return false;
                }
            }
        }

        public bool IsReadOnly => false;

        public Type ClientType { get; } = typeof(PgPatient);

        public Type JournalType { get; } = typeof(PgJournal);

        public Type SessionType { get; } = typeof(PgSession);

        public DatabaseType DatabaseType { get; } = DatabaseType.PostgreSQL;

        /// <summary>
        /// SetProperty raises the change notification. Connect also raises IsConnected in its
        /// finally block, so listeners hear about every attempt, whether it succeeds or fails.
        /// </summary>
        public bool IsConnected { get => m_isConnected; set => SetProperty(value, ref m_isConnected); }

        public Func<bool> SelectClientAction { get; set; }

        /// <summary>
        /// Setting the same instance does nothing. When switching away from a patient, each of its
        /// sessions gets Clear(true) before the new value is stored. For a PgPatient, reading
        /// Sessions here loads them from the database if they were never read.
        /// </summary>
        public IClient SelectedClient
        {
            get => m_selectedPatient;
            private set
            {
                if (m_selectedPatient == value)
                {
                    return;
                }

                if (m_selectedPatient != null)
                {
                    foreach (var session in m_selectedPatient.Sessions)
                    {
                        session.Clear(true);
                    }
                }
                m_selectedPatient = value;
                OnPropertyChanged(nameof(SelectedClient));
            }
        }

        #region Creation
        /// <summary>
        /// Initialize(true) makes Entity Framework create the database and tables even if
        /// initialization already ran. The migration hook runs next, then an admin row stamped with
        /// CurrentVersion is written. Any exception is rethrown unchanged.
        /// </summary>
        public static void CreateCatalog()
        {
            try
            {
                using var context = new PgDbContext();

                // Create the database and tables.
                context.Database.Initialize(true);

                PgDbMigration.OnCatalogCreated(context);

                // Save admin record
                SaveAdminRecord(context);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Additions

        /// <summary>
        /// Only the in-memory list changes; the patient is not saved here. The event reports the
        /// last index, which is where List.Add placed it.
        /// </summary>
        public void AddClient(IClient patient)
        {
            m_patients.Add(patient);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, patient, m_patients.Count - 1));
        }

        #endregion

        #region Connection

        /// <summary>
        /// Returns Success at once if already connected. Example with CurrentVersion 1: a stored
        /// Version of 2 throws, a Version of 0 migrates, and a missing row migrates and re-reads,
        /// throwing if it is still missing. Any exception clears IsConnected and is rethrown.
        /// </summary>
        public ConnectionResult Connect()
        {
            if (IsConnected)
            {
                return ConnectionResult.Success;
            }

            PgDbContext context = null;
            try
            {
                // open a new connection
                context = OpenConnection();

                // OpenConnection either returns a context or throws, so the Failed result below is
                // never reached by the shown code.
                if (context != null)
                {
                    // try to get the admin record
                    var dbAdmin = LoadAdminRecord(context);

                    // if no admin record we need to add one
                    if (dbAdmin == null)
                    {
                        // if there is no admin table, create one
                        Migrate(ref context);

                        // now re-try getting the admin record
                        dbAdmin = LoadAdminRecord(context);
                        if (dbAdmin == null)
                        {
                            throw new Exception("PostgreSQL: cannot load admin record");
                        }
                    }

                    // Fail if the database is newer than we can handle
                    if (dbAdmin.Version > PgDbAdmin.CurrentVersion)
                    {
                        throw new Exception($"PostgreSQL: Database version {dbAdmin.Version} is higher than supported {PgDbAdmin.CurrentVersion}, please update the software");
                    }
                    // We need to migrate this database
                    else if (dbAdmin.Version != PgDbAdmin.CurrentVersion)
                    {
                        Migrate(ref context);
                    }

                    // load all the data
                    ConnectionResult result = LoadPatients();

                    // we are referenced and connected, only after the patients loaded
                    if (result == ConnectionResult.Success)
                    {
                        DatabaseManager.Database = this;
                        IsConnected = true;
                    }

                    return result;
                }

                return ConnectionResult.Failed;
            }
            catch
            {
                Close();
                throw;
            }
            finally
            {
                // After a migration this disposes the replacement context created by Migrate,
                // because the original was already disposed there.
                context?.Dispose();
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        /// <summary>
        /// Runs PgDbMigration and checks the schema. It then closes and disposes the caller's
        /// context and puts a new open one in its place before writing the admin row. With no
        /// record passed, the row is stamped with CurrentVersion. The ref parameter lets Connect
        /// keep using, and later dispose, the new context.
        /// </summary>
        private void Migrate(ref PgDbContext context)
        {
            try
            {
                PgDbMigration.Migrate(context);

                EnsureSchemaMatches(context);

                // Open a new connection
                context.Connection.Close();
                context.Dispose();

                context = new PgDbContext();
                context.Connection.Open();

                SaveAdminRecord(context);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only clears the flag. The class keeps no open context between calls, because each
        /// operation builds and disposes its own.
        /// </summary>
        private void Close()
        {
            IsConnected = false;
        }

        public IClient CreateClient()
        {
            return new PgPatient();
        }

        public IJournal CreateJournal()
        {
            // The journal is tied to the selected patient. If that patient is not a PgPatient, the
            // cast passes null.
            return new PgJournal(SelectedClient as PgPatient);
        }

        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            // The session is created for the currently selected client; null is passed as the last
            // argument.
            return new PgSession(moduleId, earside, SelectedClient, null);
        }

        public bool Disconnect()
        {
            Close();
            return true;
        }

        public void Dispose()
        {
            Close();
        }

        public IEnumerator<IClient> GetEnumerator()
        {
            return m_patients.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This store has no print support, so every call throws.
        /// </summary>
        public bool ExecutePrint(string[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This store keeps no users.
        /// </summary>
        public bool SaveUser(IUser user) => false;

        public bool DeleteUser(IUser user) => false;

        public IJournal GetLaunchJournal(string[] args)
        {
            return null;
        }

        public ISession GetLaunchSession(string[] args)
        {
            return null;
        }

        /// <summary>
        /// Unlink deletes the row first, so a database error throws before the list changes. The
        /// index is taken before removal so the Remove event reports the old position; it is -1 if
        /// the patient was not listed.
        /// </summary>
        public void Remove(IClient patient)
        {
            patient.Unlink();
            var index = m_patients.IndexOf(patient);
            _ = m_patients.Remove(patient);

            if (SelectedClient == patient)
            {
                SelectedClient = null;
                OnPropertyChanged("SelectedPatient");
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, patient, index));
        }

        /// <summary>
        /// Returns true only when switching is allowed and the patient differs from the current
        /// one. With no CanSwitchClientFunc subscriber, switching is allowed. With several
        /// subscribers, the multicast Invoke returns the last handler's answer. Passing null
        /// deselects.
        /// </summary>
        public bool SelectClient(IClient patient)
        {
            if (CanSwitchClientFunc == null || CanSwitchClientFunc.Invoke())
            {
                if (!Equals(SelectedClient, patient))
                {
                    SelectedClient = patient;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Defers entirely to SelectClientAction and returns false when none is set.
        /// </summary>
        public bool SelectClient()
        {
            var result = SelectClientAction?.Invoke();
            return result ?? false;
        }

        #region ILocalDatabase

        public event Func<bool> CanSwitchClientFunc;

        /// <summary>
        /// Tests the new connection string from ConnectionStringBuilder, not the saved one. The
        /// result is null on success or the logged exception.
        /// </summary>
        public async Task<Exception> ValidateConnection()
        {
            try
            {
                return await ValidateConnection(ConnectionStringBuilder.NewConnectionString).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("PostgreSQL", ex);
                return ex;
            }
        }
        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// The in-memory patient list. LoadPatients fills it, AddClient and Remove edit it, and
        /// CollectionChanged indices refer to positions in it.
        /// </summary>
        private readonly List<IClient> m_patients = new List<IClient>();

        private IClient m_selectedPatient;
        private bool m_isConnected;

        private static string ConnectionString => ConnectionStringBuilder.ConnectionString;

        /// <summary>
        /// Any exception yields null, including a missing Admin table on an older catalog. Connect
        /// treats null as the cue to migrate.
        /// </summary>
        private static PgDbAdmin LoadAdminRecord(PgDbContext context)
        {
            try
            {
                return context.Admin.FirstOrDefault();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Upserts the single admin row: the first row found, or a new one, takes Version, Flags
        /// and Data from dbAdmin. With no dbAdmin, a fresh PgDbAdmin supplies CurrentVersion, Flags
        /// 0 and null Data.
        /// </summary>
        private static void SaveAdminRecord(PgDbContext context, PgDbAdmin dbAdmin = null)
        {
            try
            {
                dbAdmin ??= new PgDbAdmin();

                if (context.Admin.FirstOrDefault() is not PgDbAdmin dbEntry)
                {
                    dbEntry = new PgDbAdmin();
                    context.Admin.Add(dbEntry);
                }
                dbEntry.Version = dbAdmin.Version;
                dbEntry.Flags = dbAdmin.Flags;
                dbEntry.Data = dbAdmin.Data;
                _ = context.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the current list, so a reconnect lists each patient once. On failure it shows a
        /// warning and returns Failed instead of throwing.
        /// </summary>
        private ConnectionResult LoadPatients()
        {
            var result = ConnectionResult.Failed;
            try
            {
                using PgDbContext context = new PgDbContext();
                context.Database.Connection.Open();
                m_patients.Clear();
                // ToList reads all rows before mapping. Each PgPatient keeps its row Id as the
                // database key and loads its sessions and journals only when they are read.
                foreach (var dbPatient in context.Patients.ToList())
                {
                    if (dbPatient != null)
                    {
                        var patient = new PgPatient(dbPatient.Id);
                        PgMapper.ToPatient(dbPatient, patient);
                        m_patients.Add(patient);
                    }
                }
                result = ConnectionResult.Success;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                ErrorLogger.Log(ex.Source, ex);
                SuiteProps.WarningMessageBox(ex.GetFullMessage("\n\n"));
            }
            return result;
        }

        /// <summary>
        /// A null argument falls back to the saved connection string. Any failure is logged and
        /// returned as false.
        /// </summary>
        private static bool CatalogExists(string connectionString)
        {
            try
            {
                PgDbConfiguration.EnsureRegistered();
                using var context = new PgCatalogDbContext(connectionString ?? ConnectionStringBuilder.ConnectionString);
                return context.Database.Exists();
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("PostrgetSQLInternal", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a raw Npgsql connection with pooling off, so each check makes a real new
        /// connection instead of reusing a pooled one. It also sets the 30-second timeout. Returns
        /// null on success and the exception otherwise; every exception, including a bad connection
        /// string, is caught and returned rather than thrown.
        /// </summary>
        public static async Task<Exception> ValidateConnection(string connectionString)
        {
            try
            {
                PgDbConfiguration.EnsureRegistered(true);

                var builder = new NpgsqlConnectionStringBuilder(connectionString) { Pooling = false, Timeout = ValidateConnectionTimeoutSeconds };
                using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
                {
                    try
                    {
                        await connection.OpenAsync().ConfigureAwait(false);
                        return null;
                    }
                    catch (PostgresException ex)
                    {
                        return ex;
                    }
                    catch (NpgsqlException ex)
                    {
                        return ex;
                    }
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Clears IsConnected before trying. On failure it disposes the half-built context, clears
        /// the flag again and rethrows, so the caller gets either an open context or an exception.
        /// </summary>
        private PgDbContext OpenConnection()
        {
            PgDbContext context = null;
            try
            {
                PgDbConfiguration.EnsureRegistered();

                Close();
                context = new PgDbContext();

                VerifyCatalogPresent(context);

                context.OpenConnection();
                return context;
            }
            catch (Exception)
            {
                context?.Dispose();
                Close();
                throw;
            }
        }

        /// <summary>
        /// Ensures the actual database schema reflects the current model.
        /// If not, and the mismatch cannot be resolved through migration, an InvalidOperationException is thrown.
        /// </summary>
        private static void EnsureSchemaMatches(PgDbContext context)
        {
            // The connection may have been closed by migration, so it is reopened before the model
            // check.
            if (context.Database.Connection.State != ConnectionState.Open)
            {
                context.OpenConnection();
            }
            if (context.Database.CompatibleWithModel(false))
            {
                return;
            }

            // If the model check fails, PgDbMigration's column check is tried before giving up.
            if ( PgDbMigration.ValidateColumns(context) )
            {
                return;
            }
            throw new InvalidOperationException("Schema does not match the current model after create/upgrade.");
        }

        /// <summary>
        /// Opens the connection when the catalog is not reported as existing.
        /// </summary>
        private static void VerifyCatalogPresent(PgDbContext context)
        {
            if (context.Database.Exists())
            {
                return;
            }
            context.OpenConnection();
        }

        #endregion
    }
}

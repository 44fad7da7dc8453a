/*
 * Serves as the local SQL Server Express database behind IDatabase and ILocalDatabase, working
 * through the EF context. Connect opens a connection and checks the schema version in the admin
 * record. It migrates an older schema, rejects a newer one, then loads every patient row into the
 * in-memory client list. AddClient and Remove keep that list in step and raise CollectionChanged
 * with the item's index. SelectClient changes the selection only when CanSwitchClientFunc allows
 * it. The Create methods build client, session and journal objects, binding sessions and journals
 * to the selected client.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.SuiteTools;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.SQLExpress
{
    public class SQLExpressDB : PropertyChangeHelper, IDatabase, ILocalDatabase
    {
        internal const string TimeFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// The schema version this code supports. A database reporting a higher version is rejected
        /// by Connect, and a lower one is migrated.
        /// </summary>
        private const int DatabaseSchemaVersion = 2;
        private IClient m_selectedClient;

        /// <summary>
        /// Filled by Connect. Enumerating this database enumerates this list.
        /// </summary>
        private readonly List<IClient> m_clients = new List<IClient>();

        public static bool Exists { get
            {
                // Any failure, such as an unreachable server, reports false instead of throwing.
                try
                {
                    using (SelviTixDbContext context = new SelviTixDbContext())
                    {
                        return context.Database.Exists();
                    }
                }
                catch (Exception) { }
                return false;
            }
        }

        private bool m_isConnected;
        public bool IsConnected { get => m_isConnected;
            set => SetProperty(value, ref m_isConnected);
        }

        public DatabaseType DatabaseType => DatabaseType.SQLExpress;

        public Type SessionType => typeof(SQLExpressSession);

        public Type ClientType => typeof(SQLExpressClient);

        public Type JournalType => typeof(SQLExpressJournal);
        public IClient SelectedClient { get => m_selectedClient;
            private set
            {
                // Reassigning the same instance does nothing and raises no event.
                if (ReferenceEquals(m_selectedClient, value))
                {
                    return;
                }

                if (m_selectedClient != null)
                {
                    // The previous client's sessions are each cleared with Clear(true). For a
                    // SQLExpressClient, reading Sessions here loads them from the database if they
                    // were not loaded yet.
                    foreach (var session in m_selectedClient.Sessions)
                    {
                        session.Clear(true);
                    }
                }
                m_selectedClient = value;
                OnPropertyChanged(nameof(SelectedClient));
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// With several handlers attached, Invoke returns only the last handler's result.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;
        public event NotifyCollectionChangedEventHandler  CollectionChanged;

        public void AddClient(IClient client)
        {
            m_clients.Add(client);
            // The new client sits at the end of the list, so its index is Count - 1.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, client, m_clients.Count - 1));
        }

        public async Task<Exception> ValidateConnection()
        {
            try
            {
                EfConfiguration.EnsureRegistered(true);
                using (SelviTixDbContext context = new SelviTixDbContext(true))
                {
                    try
                    {
                        if (!context.Database.Exists())
                        {
                            // This is not a SqlException, so the inner catch skips it. The outer
                            // catch logs it and returns it.
                            throw new SQLExpressDBException("Database " + ConnectionStringBuilder.Settings.SqlCatalog + " doesn't exist", 249856); 
                        }
                        // ConfigureAwait(false) lets the rest of this method, including the
                        // finally, run off the caller's context. Returning null signals success.
                        await context.Database.Connection.OpenAsync().ConfigureAwait(false);
                        return null;
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors are returned without logging, unlike the errors caught by the
                        // outer catch.
                        return ex;
                    }
                    finally
                    {
                        if (context.Database.Connection != null && context.Database.Connection.State != System.Data.ConnectionState.Closed)
                        {
                            context.Database.Connection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("SqlDatabase",ex);
                return ex;
            }
        }

        private EfAdmin LoadAdminRecord(SelviTixDbContext context)
        {
            try
            {
                // Creates the admin table when it is missing. Any failure here yields null, which
                // Connect treats as an unmigrated database.
                if (!EfMigrator.TableExists<EfAdmin>(context))
                {
                    EfMigrator.CreateTable<EfAdmin>(context);
                }
                return context.Admin.FirstOrDefault();
            }
            catch(Exception)
            { 
            }
            return null;
        }

        public ConnectionResult Connect()
        {
            try
            {
                // A repeated call on a connected database returns success without reloading
                // clients.
                if (IsConnected)
                {
                    return ConnectionResult.Success;
                }
                EfConfiguration.EnsureRegistered(false);

                using (SelviTixDbContext context = new SelviTixDbContext())
                {
                    context.Database.Connection.Open();

                    EfAdmin adminRecord = LoadAdminRecord(context);

                    // With a null record the lifted comparison is false, so a missing record is
                    // never rejected here.
                    if (adminRecord?.Version > DatabaseSchemaVersion)
                    {
                        throw new Exception($"Database schema version {adminRecord.Version} is newer than supported {DatabaseSchemaVersion}, please update the software");
                    }

                    if (adminRecord == null || adminRecord.Version < DatabaseSchemaVersion)
                    {
                        EfMigrator.Migrate(context, adminRecord);
                        // Called without a record, so it writes the values of a newly constructed
                        // EfAdmin.
                        SaveAdminRecord(context);
                    }

                    // Patients left from an earlier failed attempt are dropped, so a retry does
                    // not list them twice.
                    m_clients.Clear();
                    DbSet<EfPatient> sqlPatients = context.Patients;
                    // Each row becomes a client through the row constructor, which copies every
                    // field.
                    foreach (EfPatient sqlPatient in sqlPatients)
                    {
                        m_clients.Add(new SQLExpressClient(sqlPatient));
                    }
                }

            }
            catch (Exception ex)
            {
                // Patients added before the failure remain in m_clients until the next Connect.
                IsConnected = false;
                ErrorLogger.Log("SqlDatabase",ex);
                SuiteProps.WarningMessageBox(ex.Message);
                return ConnectionResult.Failed;
            }

            // Becomes the current database and reports connected only after all patients have
            // loaded.
            DatabaseManager.Database = this;
            IsConnected              = true;
            return ConnectionResult.Success;
        }


        public IClient CreateClient()
        {
            return new SQLExpressClient();
        }

        public IJournal CreateJournal()
        {
            // Binds the journal to the current selection, which may be null.
            return new SQLExpressJournal(SelectedClient);
        }

        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            return new SQLExpressSession(moduleId, earside, SelectedClient);
        }

        public bool Disconnect()
        {
            // Nothing is closed, and IsConnected stays true.
            return true;
        }

        public bool ExecutePrint(string[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This store keeps no users.
        /// </summary>
        public bool SaveUser(IUser user) => false;

        public bool DeleteUser(IUser user) => false;

        /// <summary>
        /// Launch arguments are not handled. Both launch lookups return null.
        /// </summary>
        public IJournal GetLaunchJournal(string[] args)
        {
            return null;
        }

        public ISession GetLaunchSession(string [] args)
        {
            return null;
        }

        public void Remove(IClient client)
        {
            // The client's row is deleted first. If that throws, the client stays in the list and
            // no event is raised.
            client.Unlink();
            // The index is captured before removal so the Remove event can report the position the
            // client held.
            int removalIndex = m_clients.IndexOf(client);
            m_clients.Remove(client);
            if (ReferenceEquals(SelectedClient,client))
            {
                SelectedClient = null;
                OnPropertyChanged(nameof(SelectedClient));
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, client, removalIndex));
        }

        public bool SelectClient(IClient client)
        {
            // With no handler attached, switching is allowed. Selecting the client that is already
            // selected returns false.
            if (CanSwitchClientFunc == null || CanSwitchClientFunc.Invoke())
            {
                if(!Equals(SelectedClient,client))
                {
                    SelectedClient = client;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when no SelectClientAction is set.
        /// </summary>
        public bool SelectClient() => SelectClientAction?.Invoke() ?? false;

        public Func<bool> SelectClientAction { get; set;  }

        public IEnumerator<IClient> GetEnumerator() => m_clients.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();


        /// <summary>
        /// Treats the admin table as one row: it updates the first row or adds one, copying
        /// Version, Flags and Data from efAdmin, or from a new EfAdmin when none is passed.
        /// </summary>
        private static void SaveAdminRecord(SelviTixDbContext context, EfAdmin efAdmin = null )
        {
            try
            {
                if ( efAdmin == null )
                {
                    efAdmin = new EfAdmin();
                }
                
                var rec = context.Admin.FirstOrDefault();
                if (rec == null)
                {
                    rec = new EfAdmin();
                    context.Admin.Add(rec);
                }
                rec.Version = efAdmin.Version;
                rec.Flags   = efAdmin.Flags;
                rec.Data    = efAdmin.Data;
                context.SaveChanges();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void CreateCatalog()
        {
            try
            {
                using (SelviTixDbContext context = new SelviTixDbContext())
                {
                    // Initialize(true) forces the EF initializer to run, even if it ran before,
                    // before the admin record is written. Any error is logged and rethrown.
                    context.Database.Initialize(true);
                    SaveAdminRecord(context);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("SqlDatabase",ex);
                throw;
            }
        }

        public IList<ModuleId> CanLoadSessions { get; set;  }

        public void Dispose()
        {
        }
    }

    public class SQLExpressDBException : Exception
    {
        /// <summary>
        /// Stores the caller's code in HResult so callers can tell this failure apart.
        /// </summary>
        public SQLExpressDBException(string message, int hResult) : base(message) { this.HResult = hResult; }
    }
}

/*
 * Opens one SQLite file through a SQLiteEngine and brings its tables up to SchemaVersion by
 * running the embedded Schema.sql script. It then loads every client row into an observable
 * collection, whose changes are raised again through CollectionChanged. A successful Connect
 * registers the instance as DatabaseManager.Database; the client and journal rows read it to reach
 * the engine. Switching clients can be refused through CanSwitchClientFunc, and new sessions and
 * journals are bound to the selected client. Launch sessions, printing and user storage return
 * null or false here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;

using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.SQLite
{
   /// <summary>
   /// Clients with their sessions and journals in one SQLite file; the tables are created from
   /// Schema.sql when the file is new or older than the schema.
   /// </summary>
   public class SQLiteDatabase : PropertyChangeHelper, ILocalDatabase
   {
      private const Int64 SchemaVersion = 2;

      private readonly String m_path;
      private readonly SQLiteEngine m_engine = new SQLiteEngine();
      private readonly AsyncObservableCollection<IClient> m_clients = new AsyncObservableCollection<IClient>();
      private IClient m_selectedClient;
      private Boolean m_isConnected;

      public SQLiteDatabase( String path )
      {
         m_path = path;
         // Raises the collection's changes again with this database as the sender.
         m_clients.CollectionChanged += ( s, a ) => CollectionChanged?.Invoke( this, a );
      }

      public event NotifyCollectionChangedEventHandler CollectionChanged;

      public event Func<Boolean> CanSwitchClientFunc;

      public SQLiteConnection Connection => m_engine.Connection;

      public SQLiteEngine SQLiteEngine => m_engine;

      public Boolean IsConnected
      {
         get => m_isConnected;
         private set => SetProperty( value, ref m_isConnected );
      }

      public DatabaseType DatabaseType => DatabaseType.SQLite;

      public Type SessionType => typeof( SQLiteSession );

      public Type ClientType => typeof( SQLiteClient );

      public Type JournalType => typeof( SQLiteJournal );

      public Boolean IsReadOnly => false;

      public IClient SelectedClient
      {
         get => m_selectedClient;
         private set => SetProperty( value, ref m_selectedClient );
      }

      public Func<Boolean> SelectClientAction { get; set; }

      public ConnectionResult Connect()
      {
         // A second Connect on an open database returns Success without loading the clients again.
         if( IsConnected )
         {
            return ConnectionResult.Success;
         }
         try
         {
            m_engine.Open( new SQLiteConnectionStringBuilder { DataSource = m_path }.ConnectionString );
            // SQLite keeps user_version at 0 in a new file, so the script runs there. A file at
            // version 1 also gets the script and is then marked 2; a file at 2 skips it.
            if( m_engine.GetDatabaseUserVersion() < SchemaVersion )
            {
               using( var reader = new StreamReader( typeof( SQLiteDatabase ).Assembly.GetManifestResourceStream( "Common.Data.SQLite.Schema.sql" ) ) )
               {
                  m_engine.ExecuteNonQuery( reader.ReadToEnd() );
               }
               m_engine.SetDatabaseUserVersion( SchemaVersion );
            }
            foreach( DataRow row in m_engine.GetDataTable( "select * from clients" ).Rows )
            {
               m_clients.Add( new SQLiteClient( row ) );
            }
         }
         catch( Exception ex )
         {
            // A failure while opening, upgrading or reading clients closes the engine and returns
            // Failed. IsConnected stays false and DatabaseManager.Database is left unchanged.
            m_engine.Close();
            ErrorLogger.Log( "SQLiteDatabase", ex );
            return ConnectionResult.Failed;
         }
         IsConnected = true;
         DatabaseManager.Database = this;
         return ConnectionResult.Success;
      }

      public Boolean Disconnect()
      {
         // Closing drops the engine's connection, and the cleared list raises a change for
         // listeners.
         m_engine.Close();
         m_clients.Clear();
         SelectedClient = null;
         IsConnected = false;
         return true;
      }

      /// <summary>
      /// Opens and closes a separate connection to the same path, and returns any exception as the
      /// task's result instead of throwing. A null result means the file could be opened. The work
      /// is done synchronously before the task is returned.
      /// </summary>
      public Task<Exception> ValidateConnection()
      {
         try
         {
            using( var connection = new SQLiteConnection( new SQLiteConnectionStringBuilder { DataSource = m_path }.ConnectionString ) )
            {
               connection.Open();
            }
            return Task.FromResult<Exception>( null );
         }
         catch( Exception ex )
         {
            return Task.FromResult( ex );
         }
      }

      public IClient CreateClient() => new SQLiteClient();

      public void AddClient( IClient client ) => m_clients.Add( client );

      public void Remove( IClient client )
      {
         // For a SQLiteClient, Unlink deletes its rows before the client leaves the list, and a
         // removed selected client is deselected.
         client.Unlink();
         m_clients.Remove( client );
         if( ReferenceEquals( SelectedClient, client ) )
         {
            SelectedClient = null;
         }
      }

      /// <summary>
      /// Selects the client unless a handler of CanSwitchClientFunc refuses; false also when it is
      /// selected already.
      /// </summary>
      public Boolean SelectClient( IClient client )
      {
         // && binds before ||. The call is refused when a handler exists and returns false, or
         // when the client is already selected. With several handlers on the event, only the last
         // handler's result counts.
         if( CanSwitchClientFunc != null && !CanSwitchClientFunc() || ReferenceEquals( SelectedClient, client ) )
         {
            return false;
         }
         SelectedClient = client;
         return true;
      }

      /// <summary>
      /// Without a SelectClientAction this returns false.
      /// </summary>
      public Boolean SelectClient() => SelectClientAction?.Invoke() ?? false;

      /// <summary>
      /// The session is bound to whatever client is selected at the time of the call, which may be
      /// null.
      /// </summary>
      public ISession CreateSession( ModuleId moduleId, Earside earside ) => new SQLiteSession( moduleId, earside, SelectedClient );

      public ISession GetLaunchSession( String[] args = null ) => null;

      public IJournal CreateJournal() => new SQLiteJournal( SelectedClient );

      public IJournal GetLaunchJournal( String[] args = null ) => null;

      public Boolean ExecutePrint( String[] args ) => false;

      public Boolean SaveUser( IUser user ) => false;

      public Boolean DeleteUser( IUser user ) => false;

      public IEnumerator<IClient> GetEnumerator() => m_clients.GetEnumerator();

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
   }
}

/*
 * Maps one row of the clients table to a Client. The row constructor fills the object from the
 * row's JSON data column and its guid, and Save writes the object back as JSON with its guid: it
 * inserts when there is no SQL id yet and updates otherwise. Sessions and journals are queried on
 * the first read of their properties, through the store that DatabaseManager.Database holds, and
 * Load reads both again. Unlink deletes the client's row, and deletes the rows that refer to it
 * first when the engine does not enforce foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

namespace Common.Data.SQLite
{
   /// <summary>
   /// A client (patient) row of the SQLite store: its data as JSON; its sessions and journals are read on first use.
   /// </summary>
   public class SQLiteClient : Client
   {
      private AsyncObservableCollection<ISession> m_sessions;
      private AsyncObservableCollection<IJournal> m_journals;

      public SQLiteClient()
      {
      }

      /// <summary>
      /// A missing or null data column is read as "{}", so the object keeps its defaults. The guid
      /// column must hold a GUID string, or the cast or the Guid constructor throws.
      /// </summary>
      internal SQLiteClient( DataRow dataRow ) : base( (Int64)dataRow["id"] )
      {
         JsonConvert.PopulateObject( dataRow.ConvertTo<String>( "data" ) ?? "{}", this );
         Guid = new Guid( (String)dataRow["guid"] );
      }

      /// <summary>
      /// Null whenever DatabaseKey is not an Int64. Save takes that to mean the row must be
      /// inserted, and LoadSessions, LoadJournals and Unlink then do nothing.
      /// </summary>
      [JsonIgnore]
      public Int64? SqlId => DatabaseKey as Int64?;

      [JsonIgnore]
      private SQLiteDatabase Database => DatabaseManager.Database as SQLiteDatabase;

      [JsonIgnore]
      [CloneIgnore]
      public override IObservableCollection<ISession> Sessions
      {
         get
         {
            // The collection is assigned before LoadSessions runs because LoadSessions adds
            // straight into m_sessions.
            if( m_sessions == null )
            {
               m_sessions = new AsyncObservableCollection<ISession>();
               LoadSessions();
            }
            return m_sessions;
         }
      }

      [JsonIgnore]
      [CloneIgnore]
      public override IObservableCollection<IJournal> Journals
      {
         get
         {
            if( m_journals == null )
            {
               m_journals = new AsyncObservableCollection<IJournal>();
               SQLiteJournal.LoadJournals( this, m_journals );
            }
            return m_journals;
         }
      }

      public override Boolean Load()
      {
         // If the collections were never read, reading them here creates and fills them. Clearing
         // and loading once more then gives one copy of each row either way. The Journals read
         // also guarantees that m_journals is not null when it is passed on.
         Sessions.Clear();
         LoadSessions();
         Journals.Clear();
         SQLiteJournal.LoadJournals( this, m_journals );
         return true;
      }

      /// <summary>
      /// Builds a new dictionary on every read, so it always holds the current SqlId.
      /// </summary>
      private Dictionary<String, Object> IdParameter => new Dictionary<String, Object> { { "@clientid", SqlId } };

      private void LoadSessions()
      {
         if( SqlId == null || Database == null )
         {
            return;
         }
         DataTable rows = Database.SQLiteEngine.GetDataTable( "select * from sessions where clientid = @clientid order by createdate desc", IdParameter );
         foreach( DataRow row in rows.Rows )
         {
            // Skips rows whose moduleid does not parse as a ModuleId. When
            // DatabaseManager.ModuleIds is set, it also skips modules missing from it; a null list
            // admits every module.
            if( !System.Enum.TryParse( row.ConvertTo<String>( "moduleid" ), out ModuleId moduleId ) ||
                ( DatabaseManager.ModuleIds != null && !DatabaseManager.ModuleIds.Contains( moduleId ) ) )
            {
               continue;
            }
            // An earside that does not parse leaves the enum's default value.
            System.Enum.TryParse( row.ConvertTo<String>( "earside" ), out Earside earside );
            m_sessions.Add( new SQLiteSession( moduleId, earside, this, row ) );
         }
      }

      /// <summary>
      /// Inserts or updates the client's row.
      /// </summary>
      public override Boolean Save()
      {
         if( Database == null || Database.IsReadOnly )
         {
            return false;
         }
         try
         {
            var data = new Dictionary<String, Object> { { "guid", Guid.ToString() }, { "data", JsonConvert.SerializeObject( this ) } };
            if( SqlId == null )
            {
               // The returned row id becomes DatabaseKey, so the next Save takes the update path.
               DatabaseKey = Database.SQLiteEngine.Insert( "clients", data );
            }
            else
            {
               Database.SQLiteEngine.Update( "clients", data, "id = @clientid", IdParameter );
            }
            return true;
         }
         catch( Exception ex )
         {
            // On any failure the error is logged and shown to the user, and Save returns false
            // instead of throwing.
            ErrorLogger.Log( "SQLiteClient", ex );
            SuiteProps.ErrorMessageBox( ex.Message );
            return false;
         }
      }

      /// <summary>
      /// Deletes the client's row with its sessions, tests and journals.
      /// </summary>
      public override void Unlink()
      {
         if( SqlId != null && Database != null )
         {
            // When foreign keys are not enforced, the rows that refer to the client are deleted
            // here. Tests go first because they are found through the client's sessions, which are
            // deleted next.
            if( !Database.SQLiteEngine.IsCascadingSupported )
            {
               Database.SQLiteEngine.Delete( "tests", "sessionid in (select id from sessions where clientid = @clientid)", IdParameter );
               Database.SQLiteEngine.Delete( "sessions", "clientid = @clientid", IdParameter );
               Database.SQLiteEngine.Delete( "journals", "clientid = @clientid", IdParameter );
            }
            Database.SQLiteEngine.Delete( "clients", "id = @clientid", IdParameter );
         }
         base.Unlink();
      }
   }
}

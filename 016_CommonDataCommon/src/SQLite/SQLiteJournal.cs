/*
 * Maps one row of the journals table to a Journal of a SQLiteClient. LoadJournals reads a client's
 * rows, newest first, into the client's journal collection. Save inserts or updates the row and
 * stores the create date as invariant text that LoadJournals parses back with the same format.
 * Both reach the engine through DatabaseManager.Database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Common.Data.Common;
using Common.Interfaces.Data;
using Common.SuiteTools;

using Seldavex.MvvmTools.Collections;

namespace Common.Data.SQLite
{
   /// <summary>
   /// A journal row of the SQLite store: the journal text of one client and one day. Only the
   /// journal created today can still be edited.
   /// </summary>
   public class SQLiteJournal : Journal
   {
      /// <summary>
      /// Written by Save and parsed by LoadJournals. Parts of CreateDate below one second are
      /// dropped on save.
      /// </summary>
      private const String DateFormat = "yyyy-MM-dd HH:mm:ss";

      public SQLiteJournal()
      {
      }

      public SQLiteJournal( IClient client, Object dbKey = null ) : base( client, dbKey )
      {
      }

      private static SQLiteDatabase Database => DatabaseManager.Database as SQLiteDatabase;

      /// <summary>
      /// Inserts or updates the journal's row; the client must be stored first.
      /// </summary>
      public override void Save()
      {
         // The cast throws for a client that is not a SQLiteClient. A null SqlId is stored as a
         // NULL clientid.
         var data = new Dictionary<String, Object>
         {
            { "guid", Guid.ToString() },
            { "clientid", ( (SQLiteClient)Client ).SqlId },
            { "createdate", CreateDate.ToString( DateFormat, CultureInfo.InvariantCulture ) },
            { "data", TextData }
         };
         if( DatabaseKey == null )
         {
            // The client's journals are read before the row exists, so the new journal is listed once.
            _ = Client.Journals;
            // The new row id becomes DatabaseKey, so the next Save takes the update path.
            DatabaseKey = Database.SQLiteEngine.Insert( "journals", data );
            Client.Add( this );
         }
         else
         {
            Database.SQLiteEngine.Update( "journals", data, "id = @id", new Dictionary<String, Object> { { "@id", DatabaseKey } } );
         }
         // Both flags clear after an insert as well as after an update.
         HasNewData = IsModified = false;
      }

      public override void Unlink()
      {
         if( DatabaseKey != null )
         {
            // Without a connected store nothing is deleted, but base.Unlink still runs.
            Database?.SQLiteEngine.Delete( "journals", "id = @id", new Dictionary<String, Object> { { "@id", DatabaseKey } } );
         }
         base.Unlink();
      }

      internal static void LoadJournals( SQLiteClient client, AsyncObservableCollection<IJournal> journals )
      {
         if( client.SqlId == null || Database == null )
         {
            return;
         }
         try
         {
            DataTable rows = Database.SQLiteEngine.GetDataTable( "select * from journals where clientid = @clientid order by createdate desc",
                                                                 new Dictionary<String, Object> { { "@clientid", client.SqlId } } );
            foreach( DataRow row in rows.Rows )
            {
               // A createdate not in DateFormat throws here and is caught below. Journals added
               // before the bad row stay; later rows are not loaded.
               DateTime created = DateTime.ParseExact( (String)row["createdate"], DateFormat, CultureInfo.InvariantCulture );
               journals.Add( new SQLiteJournal( client, (Int64)row["id"] )
               {
                  Guid       = new Guid( (String)row["guid"] ),
                  CreateDate = created,
                  IsReadOnly = created.Date != DateTime.Today,
                  TextData   = row["data"] as Byte[],
                  HasNewData = false,
                  IsModified = false
               } );
            }
         }
         catch( Exception ex )
         {
            // The error is logged and shown as a warning, not rethrown, so the Journals property
            // still returns the partly filled collection.
            ErrorLogger.Log( "SQLiteJournal", ex );
            SuiteProps.WarningMessageBox( ex.Message );
         }
      }
   }
}

/*
 * Stores a session and its test data sets in the SQLite tables "sessions" and "tests". A session
 * is either new, with a fresh Guid and the current time, or built from a "sessions" row, in which
 * case its data sets are read later by Load. Save first calls Load, then writes the session row
 * and re-inserts each data set that has data, all in one transaction. If that fails, Save restores
 * the previous key and marks those data sets as new and modified. Unlink deletes the session's
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Common.Data.SQLite;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;

using Seldavex.MvvmTools.Helpers.Implementations;

using Newtonsoft.Json;

namespace Common.Data.Common
{
   [JsonObject]
   [SuppressMessage( "Design", "CA1001", Justification = "m_sqlId is defined that way" )]
   [SuppressMessage( "ReSharper", "EmptyGeneralCatchClause", Justification = "Re-written with commit 3e35e0e498e8f4a382ecfd57ce4a5c82c47bdd17" )]
   internal class SQLiteSession : BaseSession
   {
      /// <summary>
      /// Written into the "dataversion" column of every row added to "tests".
      /// </summary>
      private const Int32 DataVersion = 1;

      /// <summary>
      /// Id of the "sessions" row, or null while the session has not been stored; it is also the
      /// "sessionid" value of its "tests" rows.
      /// </summary>
      private Int64? m_sqlId;

      public SQLiteSession( ModuleId moduleId, Earside earside, IClient client = null, DataRow dataRow = null ) : base( moduleId, earside, client )
      {
         if( dataRow != null )
         {
            m_sqlId      = (Int64)dataRow["id"];
            Guid         = new Guid( (String)dataRow["guid"] );
            DatabaseDate = DateTime.Parse( (String)dataRow["createdate"], CultureInfo.InvariantCulture );
            CreationDate = DatabaseDate;
            Description  = dataRow["description"] as String;
            // Leaving the session unloaded makes the first Load read its "tests" rows.
            m_isLoaded   = false;
         }
         else
         {
            Guid         = Guid.NewGuid();
            CreationDate = DateTime.Now;
         }
      }

      public override Guid Guid { get; protected set; }

      [CloneIgnore]
      [JsonIgnore]
      public override Object DatabaseKey
      {
         get => m_sqlId;
         // Only a boxed Int64 is kept; any other value clears the key.
         protected set => m_sqlId = value as Int64?;
      }

      [JsonIgnore]
      private IDatabase Database
      {
         get => DatabaseManager.Database;
      }

      [JsonIgnore]
      private SQLiteDatabase SQLiteDatabase => Database as SQLiteDatabase;

      public override Boolean Save( Boolean asNew = false )
      {
         // Stored data sets must be in memory before Save deletes their "tests" rows and writes
         // them again; otherwise they would be lost.
         Load();
         if( asNew )
         {
            m_sqlId = null;
            Guid    = Guid.NewGuid();
         }

         if( Database.IsReadOnly )
         {
            return false;
         }

         CreationDate = DatabaseDate = DateTime.Now;
         System.Data.SQLite.SQLiteTransaction trans = null;
         // Keeps the old id so the catch block can restore it.
         Int64? addError         = m_sqlId;
         try
         {
            // Marks the session as loaded so a later Load does not replace the in-memory data sets
            // with rows from "tests".
            m_isLoaded = true;
            UpdateDescription( true );
            trans = SQLiteDatabase.Connection.BeginTransaction();
            if( !m_sqlId.HasValue )
            {
               m_sqlId = SQLiteDatabase.SQLiteEngine.Insert( "sessions", GetData() );
            }
            else
            {
               SQLiteDatabase.SQLiteEngine.Update( "sessions", GetData(), $"id={m_sqlId}" );
            }

            // With asNew the key was just cleared, so the insert creates a new session row that
            // has no tests rows yet.
            if( !asNew )
            {
               SQLiteDatabase.SQLiteEngine.Delete( "tests", $"sessionid={m_sqlId}" );
            }

            // Data sets without data are not written, so after an overwrite their old rows are
            // gone.
            foreach( IDataSet set in DataSets.Where( n => n.HasData ) )
            {
               StoreDataSet( set );
            }

            trans.Commit();
            IsModified = false;
            return true;
         }
         catch( Exception ex )
         {
            UpdateDescription( true );
            // The data sets lose their keys and are flagged as new and modified, so the next Save
            // inserts them again.
            m_sqlId = addError;
            foreach( IDataSet set in DataSets.Where( n => n.HasData ) )
            {
               ( set as BaseDataSet ).DatabaseKey = null;
               set.HasNewData                     = set.IsModified = true;
            }

            trans?.Rollback();
            SuiteProps.ErrorMessageBox( ex.Message, null );
            return false;
         }
      }

      private void StoreDataSet( IDataSet dataSet )
      {
         // DatabaseKey is already the session id here, because Save inserts or updates the session
         // row before it stores any data set.
         Dictionary<String, Object> _MakeData( IDataSet t, Byte[] data ) =>
            new Dictionary<String, Object>
            {
               { "guid", Guid.ToString() },
               { "sessionid", DatabaseKey },
               { "testid", t.TestId.ToString() },
               { "testtype", (Int32)t.TestId },
               { "dataversion", DataVersion },
               { "data", data }
            };

         Byte[] binaryData = ToBinary( dataSet, true );

         ( dataSet as BaseDataSet ).DatabaseKey = SQLiteDatabase.SQLiteEngine.Insert( "tests", _MakeData( dataSet, binaryData ) );
         // The id returned by Insert becomes the data set's key.
         dataSet.HasNewData                     = dataSet.IsModified = false;
      }

      protected override Boolean Load()
      {
         lock( this )
         {
            // Returns false if the session is already loaded or has never been stored, since then
            // there are no rows to read.
            if( m_isLoaded != false || m_sqlId == null )
            {
               return false;
            }

            m_isLoaded = true;
            // Clearing the list stops a second load from adding the data sets twice.
            m_dataSets.Clear();
            DataTable data = SQLiteDatabase.SQLiteEngine.GetDataTable( "select * from tests where sessionid = '" + m_sqlId + "'" );

            foreach( DataRow row in data.Rows )
            {
               IDataSet dataSet = LoadDataSet( row );
               if( dataSet != null )
               {
                  Add( dataSet, true );
               }
            }

            DatabaseDate = CreationDate;
            OnPropertyChanged( "HasData" );
            HasNewData = false;
            IsModified = false;
            return true;
         }
      }

      private IDataSet LoadDataSet( DataRow dataRow )
      {
         if( dataRow == null )
         { return null; }

         String msg = null;
         try
         {
            TestId testId = default;
            // The enum name in "testid" is tried first; if that column is missing or cannot be
            // parsed, testId stays 0 and the integer in "testtype" is used.
            if( dataRow["testid"] != null )
            {
               System.Enum.TryParse( dataRow.ConvertTo<String>( "testid" ), out testId );
            }

            if( testId == 0 )
            {
               testId = (TestId)Convert.ToInt32( dataRow["testtype"] );
            }

            // A row that yields 0 both ways is skipped, and Load adds nothing for it.
            if( testId == 0 ) // legacy data?
            {
               return null;
            }

            IDataSet dataSet = DatasetFactory.CreateDataSet( testId, this, Convert.ToInt64( dataRow["id"] ) );
            if( dataSet == null )
            {
               return null;
            }

            // A row whose blob cannot be decoded is skipped.
            if( !FromBinary( dataSet, (Byte[])dataRow["data"], true ) )
            {
               return null;
            }

            HasNewData = IsModified = false;
            return dataSet;
         }
         catch( Exception exc )
         {
            // Any exception is logged and shown to the user, and the row is skipped.
            ErrorLogger.Log( exc.Source, exc, msg ?? String.Empty );
            SuiteProps.ErrorMessageBox( exc.Message, null );
         }

         return null;
      }

      public override Object Clone()
      {
         // Built without a data row, so the clone gets a new Guid and no key.
         SQLiteSession clone = new SQLiteSession( ModuleId, Earside, m_client );
         CloneTo( clone );
         return clone;
      }

      public override void Unlink()
      {
         if( m_sqlId != null )
         {
            SQLiteDatabase.SQLiteEngine.Delete( "sessions", $"id={m_sqlId}" );
            // If the engine does not delete child rows in cascade, the session's "tests" rows are
            // removed here.
            if( !SQLiteDatabase.SQLiteEngine.IsCascadingSupported )
            {
               SQLiteDatabase.SQLiteEngine.Delete( "tests", $"sessionid={m_sqlId}" );
            }

            // With the key cleared, a later Save inserts a new row.
            m_sqlId = null;
         }
      }

      /// <summary>
      /// The columns of the "sessions" row; Client must be a SQLiteClient, and its SqlId is stored
      /// as text.
      /// </summary>
      private IDictionary<String, Object> GetData() =>
         new Dictionary<String, Object>
         {
            { "guid", Guid.ToString() },
            { "clientid", ( (SQLiteClient)Client ).SqlId.ToString() },
            { "createdate", CreationDate.ToString( "yyyy-MM-dd HH:mm:sss", CultureInfo.InvariantCulture ) },
            { "moduleid", ModuleId.ToString() },
            { "earside", Earside.ToString() },
            { "description", Description }
         };
   }
}

/*
 * Wraps one SQLiteConnection and builds the SQL text of the store. Table, column and index names
 * and where clauses go into the text as given; row values and where values travel as command
 * parameters. Open replaces any earlier connection, turns foreign-key enforcement on and records
 * whether it took effect. Every statement goes through CreateCommand, which binds the parameters
 * and stores null as NULL. Each command is disposed after its call, and GetDataTable copies the
 * result into a DataTable before the reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Common.Interfaces.Data;

namespace Common.Data.SQLite
{
   /// <summary>
   /// The SQL of the SQLite store on one connection; values always go in as parameters.
   /// </summary>
   public class SQLiteEngine : ISqlDatabase
   {
      public SQLiteConnection Connection { get; private set; }

      /// <summary>
      /// False before Open and after Close, since Close sets Connection to null.
      /// </summary>
      public Boolean IsOpen => Connection?.State == ConnectionState.Open;

      public Boolean IsCascadingSupported { get; private set; }

      public Boolean Open( String connectString )
      {
         // Closing first means a second Open disposes the earlier connection instead of leaving it
         // open.
         Close();
         Connection = new SQLiteConnection( connectString );
         Connection.Open();
         ExecuteNonQuery( "PRAGMA foreign_keys = ON;" );
         // Reads back 1 only when SQLite actually enforces foreign keys on this connection.
         // Otherwise this is false, and SQLiteClient.Unlink deletes the dependent rows itself.
         IsCascadingSupported = Convert.ToInt64( ExecuteScalar( "PRAGMA foreign_keys;" ) ) == 1;
         return IsOpen;
      }

      public void Close()
      {
         Connection?.Dispose();
         Connection = null;
      }

      public void Dispose() => Close();

      public Int32 ExecuteNonQuery( String sql, IEnumerable<KeyValuePair<String, Object>> parameters = null )
      {
         using( SQLiteCommand command = CreateCommand( sql, parameters ) )
         {
            return command.ExecuteNonQuery();
         }
      }

      public Object ExecuteScalar( String sql, IEnumerable<KeyValuePair<String, Object>> parameters = null )
      {
         using( SQLiteCommand command = CreateCommand( sql, parameters ) )
         {
            return command.ExecuteScalar();
         }
      }

      public DataTable GetDataTable( String sql ) => GetDataTable( sql, null );

      public DataTable GetDataTable( String sql, IEnumerable<KeyValuePair<String, Object>> parameters )
      {
         var table = new DataTable();
         using( SQLiteCommand command = CreateCommand( sql, parameters ) )
         using( SQLiteDataReader reader = command.ExecuteReader() )
         {
            table.Load( reader );
         }
         return table;
      }

      public Boolean CreateTable( String tableName, Dictionary<String, String> columns, String primaryKey = null, String foreignKey = null,
                                  String referencedKey = null, String foreignTable = null, Boolean cascade = true )
      {
         // Each column becomes "name type", and PRIMARY KEY is appended to the column named by
         // primaryKey. For example, {id: INTEGER, data: TEXT} with primaryKey "id" gives "id
         // INTEGER PRIMARY KEY, data TEXT".
         var definitions = columns.Select( c => $"{c.Key} {c.Value}{( c.Key == primaryKey ? " PRIMARY KEY" : String.Empty )}" ).ToList();
         if( foreignKey != null )
         {
            // The constraint is added only when foreignKey is given; cascade, true by default,
            // adds ON DELETE CASCADE.
            definitions.Add( $"FOREIGN KEY({foreignKey}) REFERENCES {foreignTable}({referencedKey}){( cascade ? " ON DELETE CASCADE" : String.Empty )}" );
         }
         // IF NOT EXISTS leaves an existing table unchanged, even when its columns differ from
         // these.
         ExecuteNonQuery( $"CREATE TABLE IF NOT EXISTS {tableName} ({String.Join( ", ", definitions )});" );
         return true;
      }

      public Boolean CreateColumn( String tableName, String columnName, String type )
      {
         // SQLite rejects a column that already exists and this throws; DoesColumnExist can be
         // checked first.
         ExecuteNonQuery( $"ALTER TABLE {tableName} ADD COLUMN {columnName} {type};" );
         return true;
      }

      public Boolean CreateIndex( String indexName, String tableName, String columnName )
      {
         ExecuteNonQuery( $"CREATE INDEX IF NOT EXISTS {indexName} ON {tableName}({columnName});" );
         return true;
      }

      public Boolean DoesTableExist( String tableName ) =>
         Convert.ToInt64( ExecuteScalar( "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name;",
                                          new Dictionary<String, Object> { { "@name", tableName } } ) ) > 0;

      public Boolean DoesColumnExist( String tableName, String columnName ) =>
         GetDataTable( $"PRAGMA table_info({tableName});" ).Rows.Cast<DataRow>().Any( r => String.Equals( (String)r["name"], columnName, StringComparison.OrdinalIgnoreCase ) );

      public Int64 GetDatabaseUserVersion() => Convert.ToInt64( ExecuteScalar( "PRAGMA user_version;" ) );

      /// <summary>
      /// SQLite takes no parameters in a PRAGMA: the number is written in invariant form.
      /// </summary>
      public Boolean SetDatabaseUserVersion( Int64 newUserVersion )
      {
         ExecuteNonQuery( "PRAGMA user_version = " + newUserVersion.ToString( System.Globalization.CultureInfo.InvariantCulture ) + ";" );
         return true;
      }

      /// <summary>
      /// Inserts the row and returns its id.
      /// </summary>
      public Int64? Insert<ValueT>( String tableName, IDictionary<String, ValueT> rowData )
      {
         // Parameters are named by position in the dictionary. For example, {guid, data} for
         // clients gives "INSERT INTO clients (guid, data) VALUES (@p0, @p1);".
         var parameters = ToParameters( rowData );
         ExecuteNonQuery( $"INSERT INTO {tableName} ({String.Join( ", ", rowData.Keys )}) VALUES ({String.Join( ", ", parameters.Select( p => p.Key ) )});", parameters );
         // The id is read from the same connection, so it is the rowid of the row inserted just
         // above.
         return Connection.LastInsertRowId;
      }

      public Boolean Update<ValueT>( String tableName, IDictionary<String, ValueT> rowData, String where = null ) =>
         Update( tableName, rowData, where, null );

      /// <summary>
      /// Updates the rows that <paramref name="where"/> picks; its values go in as <paramref name="whereParameters"/>.
      /// </summary>
      public Boolean Update<ValueT>( String tableName, IDictionary<String, ValueT> rowData, String where, IEnumerable<KeyValuePair<String, Object>> whereParameters )
      {
         var parameters = ToParameters( rowData );
         // Pairs each column with its positional parameter, for example "guid = @p0, data = @p1".
         // The where parameters are appended after these, so their names must not be of the @pN
         // form.
         String assignments = String.Join( ", ", rowData.Keys.Zip( parameters, ( column, p ) => $"{column} = {p.Key}" ) );
         parameters.AddRange( whereParameters ?? Enumerable.Empty<KeyValuePair<String, Object>>() );
         // Returns true only when at least one row changed. A null where updates every row of the
         // table.
         return ExecuteNonQuery( $"UPDATE {tableName} SET {assignments}{( where != null ? " WHERE " + where : String.Empty )};", parameters ) > 0;
      }

      /// <summary>
      /// Both Delete overloads always prefix where with WHERE, so it must not be null. They return
      /// true only when a row was removed.
      /// </summary>
      public Boolean Delete( String tableName, String where ) => Delete( tableName, where, null );

      /// <summary>
      /// Deletes the rows that <paramref name="where"/> picks; its values go in as <paramref name="parameters"/>.
      /// </summary>
      public Boolean Delete( String tableName, String where, IEnumerable<KeyValuePair<String, Object>> parameters ) =>
         ExecuteNonQuery( $"DELETE FROM {tableName} WHERE {where};", parameters ) > 0;

      private static List<KeyValuePair<String, Object>> ToParameters<ValueT>( IDictionary<String, ValueT> rowData ) =>
         rowData.Select( ( pair, i ) => new KeyValuePair<String, Object>( "@p" + i, pair.Value ) ).ToList();

      private SQLiteCommand CreateCommand( String sql, IEnumerable<KeyValuePair<String, Object>> parameters )
      {
         var command = new SQLiteCommand( sql, Connection );
         if( parameters != null )
         {
            foreach( var parameter in parameters )
            {
               // Null values become DBNull.Value so that SQLite stores NULL.
               command.Parameters.AddWithValue( parameter.Key, parameter.Value ?? DBNull.Value );
            }
         }
         return command;
      }
   }
}

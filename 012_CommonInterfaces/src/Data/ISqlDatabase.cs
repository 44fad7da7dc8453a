using System;
using System.Collections.Generic;
using System.Data;

namespace Common.Interfaces.Data
{
    /// <summary>
    /// A void-star implementation of the database interface.
    /// </summary>
    public interface ISqlDatabase : IDisposable
    {
        /// <summary>
        /// Returns false rather than throwing when the connection cannot be opened; most calls
        /// below need IsOpen to be true.
        /// </summary>
        bool Open(string connectString);

        void Close();

        bool IsOpen { get; }

        /// <summary>
        /// When false, the cascade argument of CreateTable may have no effect.
        /// </summary>
        bool IsCascadingSupported { get; }

        /// <summary>
        /// columns maps column name to SQL type text. The foreign key arguments go together:
        /// foreignKey refers to referencedKey in foreignTable.
        /// </summary>
        bool CreateTable(string tableName, Dictionary<string, string> columns, string primaryKey = null, string foreignKey = null,
            string referencedKey = null, string foreignTable = null, bool cascade = true);

        /// <summary>
        /// type is passed as SQL type text, as in the CreateTable columns.
        /// </summary>
        bool CreateColumn(string tableName, string columnName, string type);

        /// <summary>
        /// Create an index with the name indexName for the column columnName of the table tableName.
        /// </summary>
        bool CreateIndex(string indexName, string tableName, string columnName);

        /// <summary>
        /// sql is raw query text, so values put into it must be escaped by the caller.
        /// </summary>
        DataTable GetDataTable(string sql);

        /// <summary>
        /// Check whether a table exists in the open database.
        /// </summary>
        /// <returns>
        /// True if succeed.
        /// </returns>
        bool DoesTableExist(string tableName);

        /// <summary>
        /// Check whether a column exists in a table of the open database.
        /// </summary>
        /// <returns>
        /// True if succeed.
        /// </returns>
        bool DoesColumnExist(string tableName, string columnName);

        /// <summary>
        /// Gets user version of the database, which is typically used to identify the appropriate schema.
        /// </summary>
        long GetDatabaseUserVersion();

        /// <summary>
        /// Set the user version of the database.
        /// </summary>
        bool SetDatabaseUserVersion(long newUserVersion);

        /// <summary>
        /// Insert a new row in a  table.
        /// </summary>
        long? Insert<ValueT>(string tableName, IDictionary<string, ValueT> rowData);

        /// <summary>
        /// Update a rows in a table.
        /// </summary>
        bool Update<ValueT>(string tableName, IDictionary<string, ValueT> rowData, string @where = null);

        /// <summary>
        /// Delete a rows from a table.
        /// </summary>
        bool Delete(string tableName, string @where);
    }
}

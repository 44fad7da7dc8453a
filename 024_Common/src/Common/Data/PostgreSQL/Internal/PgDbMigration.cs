/*
 * Brings a PostgreSQL schema in line with the entity classes exposed as DbSet properties on a
 * PgDbContext, reading [Table], [Column], [Key] and PgColumnAttribute through reflection. Migrate
 * runs the steps in a fixed order: create missing tables with no columns, add missing columns,
 * verify every mapped column exists, change column types that differ, then drop the migration
 * history table. Existence checks query information_schema with bound parameters. DDL is built as
 * text, with identifiers quoted by one shared NpgsqlCommandBuilder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations; // na atributy ako [Key]
using System.ComponentModel.DataAnnotations.Schema;// na atributy ako [Table], [Column]
using System.Data.Entity;                          // na DbContext a DbSet
using System.Reflection;                           // na GetProperties
using Common.Data.PostgreSQL.Entities;
using Common.SuiteTools;                           // pre ErrorLogger
using Npgsql;
using PostgreSQL.PostgreSQL.Entities;              // pre PgColumnAttribute

namespace Common.Data.PostgreSQL.Internal
{
	internal static class PgDbMigration
	{
		private const string PublicSchema = "public";
		private const string MigrationHistoryTable = "__MigrationHistory";

		/// <summary>
		/// Returns false and null names when the type has no [Table]. Otherwise the schema falls
		/// back to "public" when blank, and the name falls back to the type name. With quote set,
		/// both come back double-quoted for direct use in SQL text.
		/// </summary>
		private static bool GetTableAttributes(Type entityType, out string schemaName, out string tableName, bool quote = false)
		{
			var tableAttr = entityType.GetCustomAttribute<TableAttribute>();
			if(tableAttr == null)
			{
				schemaName = null;
				tableName = null;
				return false;
			}

			schemaName = string.IsNullOrWhiteSpace(tableAttr.Schema) ? PublicSchema : tableAttr.Schema;
			tableName = tableAttr.Name ?? entityType.Name;

			if(quote)
			{
				schemaName = CommandBuilder.QuoteIdentifier(schemaName);
				tableName = CommandBuilder.QuoteIdentifier(tableName);
			}

			return true;
		}


		/// <summary>
		/// Builds a quoted table reference, optionally followed by a quoted column list. Example:
		/// [Table("Items")] with column "Id" gives "public"."Items" ("Id"). Returns null for a type
		/// without [Table].
		/// </summary>
		internal static string GetTableSql(Type entityType, string columnName = null)
		{
			// The lookup uses the [Table] attribute of entityType.
			if(GetTableAttributes(entityType, out var schemaName, out var tableName, quote: true))
			{
				string tblSql = $"{schemaName}.{tableName}";
				if (columnName != null)
				{
					tblSql += $" ({CommandBuilder.QuoteIdentifier(columnName)})";
				}
				return tblSql;
			}
			return null;
		}

		/// <summary>
		/// Sets the Data column of the PgDbTest table to EXTERNAL storage, so PostgreSQL keeps
		/// large values out of line without compressing them. Does nothing if PgDbTest has no
		/// [Table].
		/// </summary>
		public static void OnCatalogCreated(PgDbContext context)
		{
			if(GetTableAttributes(typeof(PgDbTest), out var schemaName, out var tableName, quote: true))
			{
				string dataCol = CommandBuilder.QuoteIdentifier("Data");
				string sql = $"ALTER TABLE {schemaName}.{tableName} ALTER COLUMN {dataCol} SET STORAGE EXTERNAL";

				context.Database.ExecuteSqlCommand(sql);
			}
		}

		/// <summary>
		/// Returns false at the first [Column] property whose column is missing from its table.
		/// Entities without [Table] and properties without [Column] are skipped. Names are passed
		/// unquoted because ColumnExists binds them as parameters and compares them ignoring case.
		/// </summary>
		public static bool ValidateColumns(PgDbContext context)
		{
			if (context.IsOpen == false)
			{
				throw new Exception("PostgreSQL: Connection is not open");
			}

            foreach (var entityType in EnumerateEntityTypes(context))
			{
				if (!GetTableAttributes(entityType, out var schema, out var table))
				{
					continue;
				}

				foreach (var property in entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					var colAttr = property.GetCustomAttribute<ColumnAttribute>();
					if (colAttr == null)
					{
						continue;
					}

					string column = colAttr.Name ?? property.Name;

					if (!ColumnExists(context.Connection, schema, table, column))
					{
						return false;
					}
				}
			}

			return true;
        }


		/// <summary>
		/// Used only for QuoteIdentifier here.
		/// </summary>
		static readonly NpgsqlCommandBuilder CommandBuilder = new NpgsqlCommandBuilder();

		/// <summary>
		/// The order matters: columns can only be added to tables that already exist. Validation
		/// throws before any type change if a mapped column is still missing.
		/// </summary>
		internal static void Migrate(PgDbContext context)
		{
			AddMissingTables(context);

			AddMissingColumns(context);

			if (!ValidateColumns(context))
			{
				throw new Exception("PGSQL: Migration failed");
			}

			AlterTypes(context);

			DropHistory(context);
		}	

		/// <summary>
		/// Failures here are only logged, so a migration that reached this point still completes.
		/// </summary>
		private static void DropHistory(PgDbContext context)
		{
			try
			{
				var schema = PublicSchema;
				var table = MigrationHistoryTable;

				// Наша ExecuteSql асоциованая к тому самому коннекшну
				ExecuteSql(context.Connection, $"DROP TABLE IF EXISTS {CommandBuilder.QuoteIdentifier(schema)}.{CommandBuilder.QuoteIdentifier(table)}");
				
			}
			catch (Exception ex)
			{
				ErrorLogger.Log("PostrgeSQLInternal", $"Cannot drop migration history table: {ex}");
			}
		}

		/// <summary>
		/// Creates each missing table with an empty column list, and AddMissingColumns fills it in
		/// next. The existence check ignores case, while the created name keeps the exact case from
		/// the attribute.
		/// </summary>
		private static void AddMissingTables(PgDbContext context)
		{
			foreach (var entityType in EnumerateEntityTypes(context))
			{
				if (!GetTableAttributes(entityType, out var schema, out var table) ||
					TableExists(context.Connection, schema, table))
				{
					continue;
				}

				string sql = $"CREATE TABLE {CommandBuilder.QuoteIdentifier(schema)}.{CommandBuilder.QuoteIdentifier(table)} ()";
				ExecuteSql(context.Connection, sql);
			}
		}

		/// <summary>
		/// Adds each [Column] property that is absent from an existing table. The type comes from
		/// Column.TypeName, or else from PgMapper based on the property type, and PRIMARY KEY is
		/// appended when the property has [Key]. Tables that still do not exist are skipped.
		/// </summary>
		private static void AddMissingColumns(PgDbContext context)
		{
			foreach (var entityType in EnumerateEntityTypes(context))
			{
				if (!GetTableAttributes(entityType, out var schema, out var table) ||
					!TableExists(context.Connection, schema, table))
				{
					continue;
				}

				foreach (var property in entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					var colAttr = property.GetCustomAttribute<ColumnAttribute>();
					if (colAttr == null)
					{
						continue;
					}

					string column = colAttr.Name ?? property.Name;

					var keyAttr = property.GetCustomAttribute<KeyAttribute>();
					string primarySql = keyAttr != null ? " PRIMARY KEY" : string.Empty;

					if (!ColumnExists(context.Connection, schema, table, column))
					{
						
						string columnTypeAlter = colAttr.TypeName ?? PgMapper.GetPgTypeName(property.PropertyType);
						string alterSql = $"ALTER TABLE {CommandBuilder.QuoteIdentifier(schema)}.{CommandBuilder.QuoteIdentifier(table)} " +
										  $"ADD COLUMN IF NOT EXISTS {CommandBuilder.QuoteIdentifier(column)} {columnTypeAlter}{primarySql}";
						ExecuteSql(context.Connection, alterSql);
					}
				}
			}
		}

		

		/// <summary>
		/// Walks from the context's runtime type up its base classes, stopping before object, and
		/// yields T for each public DbSet&lt;T&gt; property. DeclaredOnly keeps each level from
		/// re-reporting inherited properties, but a type named by two DbSet properties is still
		/// yielded twice. The sequence is lazy, so reflection runs again on every enumeration.
		/// </summary>
		private static IEnumerable<Type> EnumerateEntityTypes(DbContext context)
		{
			Type contextType = context.GetType();
			while (contextType != null && contextType != typeof(object))
			{
				foreach (var prop in contextType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					Type type = prop.PropertyType;
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DbSet<>))
					{
						yield return type.GetGenericArguments()[0];
					}
				}

				contextType = contextType.BaseType;
			}
		}

		/// <summary>
		/// Runs the text without parameters, so callers must quote identifiers themselves.
		/// </summary>
		private static void ExecuteSql(NpgsqlConnection connection, string sql)
		{
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Matches schema, table and column case-insensitively through lower(). ExecuteScalar
		/// returns null when no row matches, which gives false.
		/// </summary>
		private static bool ColumnExists(NpgsqlConnection connection, string schema, string table, string column)
		{
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = @"SELECT 1 FROM information_schema.columns 
                                    WHERE lower(table_schema) = lower(@schema) 
                                    AND lower(table_name) = lower(@table) 
                                    AND lower(column_name) = lower(@column)";

				cmd.Parameters.AddWithValue("schema", schema);
				cmd.Parameters.AddWithValue("table", table);
				cmd.Parameters.AddWithValue("column", column);
				var result = cmd.ExecuteScalar();

				return result != null && result != DBNull.Value;
			}
		}

		/// <summary>
		/// Uses the same case-insensitive lookup, but only BASE TABLE rows count, so a view with
		/// the table's name does not.
		/// </summary>
		private static bool TableExists(NpgsqlConnection connection, string schema, string table)
		{
			using (NpgsqlCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = @"SELECT 1 FROM information_schema.tables 
                                    WHERE lower(table_schema) = lower(@schema) 
                                    AND lower(table_name) = lower(@table)
                                    AND table_type = 'BASE TABLE'";

				cmd.Parameters.AddWithValue("schema", schema);
				cmd.Parameters.AddWithValue("table", table);
				var result = cmd.ExecuteScalar();

				return result != null && result != DBNull.Value;
			}
		}

		

		/// <summary>
		/// Resolves the wanted type as the PgColumnAttribute type, then Column.TypeName, then
		/// PgMapper, and passes it with the resolved column name to AlterTypeIfNeeded. The
		/// connection comes from context.Database.Connection rather than PgDbContext.Connection.
		/// </summary>
		private static void AlterTypes(DbContext context)
		{
			var connection = context.Database.Connection as NpgsqlConnection;

			foreach (var type in EnumerateEntityTypes(context))
			{
				var tableAttr = type.GetCustomAttribute<TableAttribute>();
				if (tableAttr == null)
					continue;

				string tableName = tableAttr.Name ?? type.Name;
				string schema = string.IsNullOrWhiteSpace(tableAttr.Schema) ? PublicSchema : tableAttr.Schema;

				foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					var colAttr = prop.GetCustomAttribute<ColumnAttribute>();
					if (colAttr == null)
						continue;

					var pgAttr = prop.GetCustomAttribute<PgColumnAttribute>();
					
					string storeType = pgAttr?.GetPgTypeName() ??  colAttr.TypeName ?? PgMapper.GetPgTypeName(prop.PropertyType);
					// Column.Name is consulted after the PgColumnAttribute name, as in the add and
					// validate steps.
					string columnName = pgAttr?.Name ?? colAttr.Name ?? prop.Name;

					AlterTypeIfNeeded(connection, schema, tableName, columnName, storeType);
				}
			}
		}

		/// <summary>
		/// Unlike ColumnExists, this lookup is case-sensitive, and a column it cannot find is left
		/// alone.
		/// </summary>
		private static void AlterTypeIfNeeded(NpgsqlConnection connection, string schema, string table, string column, string storeType)
		{
			// Проверяем текущий тип колонки
			using (var cmd = connection.CreateCommand())
			{
				cmd.CommandText = @"SELECT udt_name, data_type 
                            FROM information_schema.columns
                            WHERE table_schema = @schema
                                AND table_name = @table
                                AND column_name = @column";

				cmd.Parameters.AddWithValue("schema", schema);
				cmd.Parameters.AddWithValue("table", table);
				cmd.Parameters.AddWithValue("column", column);

				// The reader and its command are disposed before the ALTER command is created on
				// the same connection.
				using (var reader = cmd.ExecuteReader())
				{
					if (!reader.Read())
					{
						return;
					}

					// Column 0 is udt_name and column 1 is data_type, and storeType may match
					// either, ignoring case. Example: an integer column has udt_name "int4" and
					// data_type "integer", so storeType "integer" or "int4" skips the change.
					string currentDataType = reader.GetString(0);
					string currentTypeName = reader.GetString(1);
					
					if (string.Equals(currentDataType, storeType, StringComparison.OrdinalIgnoreCase) ||
						string.Equals(currentTypeName , storeType, StringComparison.OrdinalIgnoreCase))
						return;
				}
			}

			// Меняем тип, если нужно
			using (var cmd = connection.CreateCommand())
			{
				string quotedColumn = CommandBuilder.QuoteIdentifier(column);
				// The USING cast converts existing values. If any value cannot be cast,
				// ExecuteNonQuery throws and the column keeps its old type.
				cmd.CommandText = $"ALTER TABLE {CommandBuilder.QuoteIdentifier(schema)}.{CommandBuilder.QuoteIdentifier(table)} " +
								  $"ALTER COLUMN {quotedColumn} TYPE {storeType} USING {quotedColumn}::{storeType}";
				cmd.ExecuteNonQuery();
			}
		}
	}
}

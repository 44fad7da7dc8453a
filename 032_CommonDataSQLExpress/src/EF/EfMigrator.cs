/*
 * Brings a SQL Server database's schema in line with the entity classes of a SelviTixDbContext by
 * running DDL built through reflection. Migrate does nothing once the EfAdmin version is 2 or
 * more. Otherwise MigrateEntities takes each DbSet<T> property of the context, creates each
 * missing table with CreateTable, and adds only the missing columns to an existing table through
 * UpdateTable. Both paths build column definitions with BuildColumnSql, which looks up SQL types
 * through GetTypeName and m_typeMap. MigrateJournal then reshapes the Journals table, so it relies
 * on the entity pass having left Journals and Patient in place.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.SQLExpress.EF
{
    static internal class EfMigrator
    {
        /// <summary>
        /// Maps CLR property types to the SQL Server types written into DDL. BuildColumnSql can
        /// narrow the "(max)" entries with [MaxLength]. Any type not listed here, such as decimal
        /// or an enum, makes GetTypeName throw.
        /// </summary>
        public static readonly Dictionary<Type, string> m_typeMap = new Dictionary<Type, string>()
        {
            { typeof(int),          "int" },
            { typeof(long),         "bigint" },
            { typeof(short),        "smallint" },
            { typeof(char),         "nchar" },
            { typeof(double),       "float" },
            { typeof(float),        "real" },
            { typeof(bool),         "bit" },
            { typeof(Guid),         "uniqueidentifier" },
            { typeof(string),       "nvarchar(max)" },
            { typeof(DateTime),     "datetime" },
            { typeof(byte[]),       "varbinary(max)" }
        };

        public static string GetTypeName(Type type)
        {
            try
            {
                // Nullable types are unwrapped first, so int? maps to "int" as int does.
                // BuildColumnSql decides NULL or NOT NULL later. An unmapped type raises
                // KeyNotFoundException from the indexer.
                return m_typeMap[Nullable.GetUnderlyingType(type) ?? type];
            }
            catch
            {
                throw;
            }
        }

        const string SchemaName = "dbo";

        static void AddParameter(DbCommand cmd, string name, string value)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            // A null value is sent as an empty string, so the parameter never carries DBNull.
            param.Value = value ?? string.Empty;
            cmd.Parameters.Add(param);
        }

        //==========================================================================
        public static void Migrate(SelviTixDbContext context, EfAdmin efAdmin)
        {
            // Skip migrations if already migrated
            if (efAdmin?.Version >= 2)
                return;
            
            try
            {
                // Tables are created or extended before MigrateJournal alters Journals. A null
                // efAdmin counts as below version 2, so both steps run.
                MigrateEntities(context);

                if (efAdmin == null || efAdmin.Version < 2)
                    MigrateJournal(context);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        //==========================================================================
        public static bool Initialize()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        //==========================================================================
        public static void CreateTable<T>(SelviTixDbContext context) where T : class
        {
            CreateTable(context, typeof(T));
        }

        //==========================================================================
        public static void CreateTable(SelviTixDbContext context, Type tableType)
        {
            try
            {
                // A [Table] name overrides the class name. MigrateEntities, UpdateTable and
                // TableExists<T> apply the same rule, so they all address the same table.
                var attr = (TableAttribute)tableType.GetCustomAttribute(typeof(TableAttribute));

                // Starts as null so the first column gets no leading ", ".
                var columnDef = (string)null;

                foreach (var propInfo in tableType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var columnSql = BuildColumnSql(propInfo);
                    if (columnSql == null)
                        continue;

                    if (columnDef != null)
                        columnDef += ", ";

                    columnDef += columnSql;
                }

                // Example: a class Patient with no [Table] gives "CREATE TABLE dbo.Patient (Id int
                // PRIMARY KEY IDENTITY(1,1) NOT NULL, Name nvarchar(50) NULL)".
                var tableSql = $"CREATE TABLE {SchemaName}." + (attr?.Name ?? tableType.Name) + $" ({columnDef})";

                context.Database.ExecuteSqlCommand(tableSql);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns "name type nullability" for one property, or null when the property has no
        /// [Column].
        /// </summary>
        private static string BuildColumnSql(PropertyInfo propInfo)
        {
            var propType = propInfo.PropertyType;

            var columnAttribute = (ColumnAttribute)propInfo.GetCustomAttribute(typeof(ColumnAttribute));
            if (columnAttribute == null)
                return null;

            var maxLengthAttribute = (MaxLengthAttribute)propInfo.GetCustomAttribute(typeof(MaxLengthAttribute));
            var keyAttribute = (KeyAttribute)propInfo.GetCustomAttribute(typeof(KeyAttribute));

            var columnName = columnAttribute.Name ?? propInfo.Name;
            // A [Column(TypeName=...)] value is used exactly as written. Only a type taken from
            // m_typeMap is lower-cased.
            var columnType = columnAttribute.TypeName ?? GetTypeName(propType).ToLower();

            var columnSql = $"{columnName ?? ""}";

            // Example: a string with [MaxLength(50)] starts as "nvarchar(max)" and becomes
            // "nvarchar(50)". The split at '(' gives "nvarchar" and "50)", which are rejoined as
            // "nvarchar(50)". Without [MaxLength] the type stays "nvarchar(max)".
            if (columnType.Contains("(max)"))
            {
                if (maxLengthAttribute != null)
                    columnType = columnType.Replace("(max)", $"({maxLengthAttribute.Length})");

                var typeParts = columnType.Split('(');
                columnSql += $" {typeParts[0]}({typeParts[1]}";
            }
            else
            {
                columnSql += $" {columnType}";
            }

            if (keyAttribute != null)
            {
                // A [Key] property becomes an identity primary key starting at 1 and stepping by
                // 1, whatever its CLR nullability.
                columnSql += " PRIMARY KEY IDENTITY(1,1) NOT NULL";
            }
            else
            {
                // Reference types (string, byte[]) and Nullable<T> allow NULL. Other value types,
                // such as int, bool and DateTime, are NOT NULL.
                columnSql += propType.IsClass || Nullable.GetUnderlyingType(propType) != null
                    ? " NULL" : " NOT NULL";
            }

            return columnSql;
        }

        private static void MigrateEntities(SelviTixDbContext context)
        {
            foreach (var tableType in EnumerateTableTypes(context))
            {
                var attr = (TableAttribute)tableType.GetCustomAttribute(typeof(TableAttribute));
                var tableName = attr?.Name ?? tableType.Name;

                // Create a new Table if it doesn't exist already
                if (TableExists(context, tableName))
                {
                    UpdateTable(context, tableType);
                }
                else
                {
                    CreateTable(context, tableType);
                }
            }
        }

        /// <summary>
        /// Adds each [Column] property whose column is absent. Existing columns are never altered,
        /// and columns with no matching property are never dropped.
        /// </summary>
        private static void UpdateTable(SelviTixDbContext context, Type tableType)
        {
            var attr = (TableAttribute)tableType.GetCustomAttribute(typeof(TableAttribute));
            string tableName = attr?.Name ?? tableType.Name;

            foreach (var propInfo in tableType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var columnAttr = (ColumnAttribute)propInfo.GetCustomAttribute(typeof(ColumnAttribute));
                if (columnAttr == null)
                    continue;

                var columnName = columnAttr?.Name ?? propInfo.Name;

                if (!ColumnExists(context, tableName, columnName))
                {
                    // A NOT NULL column added to a table that already has rows needs a value for
                    // those rows, so one that is not the key gets its type's zero as default: 0
                    // (false for bit, 1900-01-01 for datetime) or the empty Guid.
                    var columnSql = BuildColumnSql(propInfo);
                    if (columnSql.EndsWith(" NOT NULL") && propInfo.GetCustomAttribute(typeof(KeyAttribute)) == null)
                        columnSql += propInfo.PropertyType == typeof(Guid) ? $" DEFAULT '{Guid.Empty}'" : " DEFAULT 0";
                    var alterTableSql = $"ALTER TABLE {SchemaName}.{tableName} ADD {columnSql}";
                    context.Database.ExecuteSqlCommand(alterTableSql);
                }
            }
        }

        public static bool TableExists<T>(SelviTixDbContext context) where T : class
        {
            var attr = (TableAttribute)typeof(T).GetCustomAttribute(typeof(TableAttribute));
            var tableName = attr?.Name ?? typeof(T).Name;
            return TableExists(context, tableName);
        }

        private static bool TableExists(SelviTixDbContext context, string tableName)
        {
            try
            {
                using (DbCommand cmd = context.Database.Connection.CreateCommand())
                {
                    // Filters on table_name only, so a table of that name in any schema counts.
                    // The cast relies on COUNT(*) coming back as an int.
                    cmd.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE table_name = @tableName";
                    AddParameter(cmd, "@tableName", tableName);
                    return (int)cmd.ExecuteScalar() > 0;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static bool ColumnExists(SelviTixDbContext context, string tableName, string columnName)
        {
            using (DbCommand cmd = context.Database.Connection.CreateCommand())
            {
                cmd.CommandText = "SELECT 1 FROM information_schema.columns WHERE table_name = @tableName AND column_name = @columnName";
                AddParameter(cmd, "@tableName", tableName);
                AddParameter(cmd, "@columnName", columnName);
                // When the column is absent, SELECT 1 returns no row and ExecuteScalar gives null,
                // which is read as false.
                object result = cmd.ExecuteScalar();
                return result != null && result != DBNull.Value;
            }
        }

        private static object ExecuteSql(this SelviTixDbContext context, string sql)
        {
            using (DbCommand cmd = context.Database.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        // Helper method to enumerate table types
        private static IEnumerable<Type> EnumerateTableTypes(DbContext context)
        {
            // Walks from the context's runtime type up through its base classes. DeclaredOnly
            // keeps an inherited property from being seen again at each level.
            for (var type = context.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                var properties = type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                foreach (var propInfo in properties)
                {
                    var propInfoType = propInfo.PropertyType;
                    if (!propInfoType.IsGenericType || propInfoType.GetGenericTypeDefinition() != typeof(DbSet<>))
                        continue;

                    // Yields T for each DbSet<T> property. If two properties share a T, it is
                    // yielded twice, and the second pass finds the table already there and only
                    // checks its columns.
                    yield return propInfoType.GetGenericArguments()[0];
                }
            }
        }

        /// <summary>
        /// Makes Journals.ModuleId a nullable nvarchar(50) and recreates FK_journal_patient with ON
        /// DELETE CASCADE. The constraint must exist for the DROP to succeed, and any SQL error
        /// propagates out of Migrate.
        /// </summary>
        private static void MigrateJournal(SelviTixDbContext context)
        {
            var updateScrollColumn = $"ALTER TABLE {SchemaName}.Journals ALTER COLUMN ModuleId NVARCHAR(50) NULL";
            context.Database.ExecuteSqlCommand(updateScrollColumn);

            var dropConstraint = $"ALTER TABLE {SchemaName}.Journals DROP CONSTRAINT FK_journal_patient";
            context.Database.ExecuteSqlCommand(dropConstraint);

            // WITH CHECK validates the existing rows, so the ADD fails if any Journals.PatientId
            // has no matching Patient id.
            var addContraint = $"ALTER TABLE {SchemaName}.Journals WITH CHECK ADD CONSTRAINT FK_journal_patient FOREIGN KEY(PatientId) REFERENCES {SchemaName}.Patient (id) ON DELETE CASCADE";
            context.Database.ExecuteSqlCommand(addContraint);
        }
    }
}

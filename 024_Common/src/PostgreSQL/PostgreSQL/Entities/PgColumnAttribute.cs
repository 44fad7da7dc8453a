using Common.Data.PostgreSQL.Internal;
using NpgsqlTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace PostgreSQL.PostgreSQL.Entities
{
    public class PgColumnAttribute : ColumnAttribute
    {
        private NpgsqlDbType _pgType;

        public PgColumnAttribute(string columnName) : base(columnName) { }

        public NpgsqlDbType PgType
        {
            get => _pgType;
            set
            {
                _pgType = value;
                // Setting the Npgsql type also sets the column's TypeName to the PostgreSQL type
                // name mapped from it, so the type written to the schema follows that mapping.
                TypeName = PgMapper.GetPgTypeName(value);
            }
        }

        public NpgsqlDbType AlterType { get; set; }

        public string GetPgTypeName()
        {
            // Zero means no alternate type was set, and then the caller gets null.
            return AlterType == 0 ? null : PgMapper.GetPgTypeName(AlterType);
        }
    }
}

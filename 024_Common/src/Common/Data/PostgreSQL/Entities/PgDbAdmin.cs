/*
 * Maps the single-row Admin table. Id defaults to 1 and Version to CurrentVersion; PgDatabase
 * compares the stored Version with CurrentVersion on connect to refuse newer catalogs or to
 * migrate older ones.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.PostgreSQL.Entities
{
    [Table("Admin")]
    class PgDbAdmin
    {
        public const int CurrentVersion = 1;

        [DefaultValue(1)]
        [Key]
        [Column]
        public int Id { get; set; } = 1;

        [Column]
        public int Version { get; set; } = CurrentVersion;

        [Column]
        public int Flags { get; set; }

        [Column]
        public string Data { get; set; }
    }
}

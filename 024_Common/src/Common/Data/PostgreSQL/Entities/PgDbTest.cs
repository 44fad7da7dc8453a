/*
 * Maps one row of the Tests table: a text TestId, an optional ear side, a byte array Data and a
 * nullable long LargeData. Each row is tied to its session by the indexed SessionId column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.PostgreSQL.Entities
{
    [Table("Tests")]
    class PgDbTest
    {
        [Key]
        [Column]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column]
        [MaxLength(40)]
        public string TestId { get; set; }

        [Column]
        public int? Earside { get; set; }

        [Column]
        public byte[] Data { get; set; }

        [Column]
        public long? LargeData { get; set; }

        [Column]
        [Index]
        public int SessionId { get; set; }

        /// <summary>
        /// To link a test to a session, set SessionId; this property is resolved from that column.
        /// </summary>
        [ForeignKey("SessionId")] // Doesn't get stored in the database
        internal virtual PgDbSession Session { get; set; }
    }
}

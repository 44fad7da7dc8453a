/*
 * Maps one row of the Sessions table. A session belongs to a patient through the indexed PatientId
 * column and owns its PgDbTest rows through Tests. ModuleId is text of at most 40 characters and
 * ModuleGuid is a Guid; the dates are text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.PostgreSQL.Entities
{
    [Table("Sessions")]
    class PgDbSession
    {
        [Key]
        [Column]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column]
        [MaxLength(40)] // Module ID Friendly
        public string ModuleId { get; set; }

        [Column]
        public Guid ModuleGuid { get; set; }

        [Column]
        [MaxLength(40)]
        public string CreatedDate { get; set; }

        [Column]
        [MaxLength(40)]
        public string UpdatedDate { get; set; }

        [Column]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a session stored without an ear side reads back as null.
        /// </summary>
        [Column]
        public int? Earside { get; set; }

        [Column]
        [Index]
        public int PatientId { get; set; }

        [ForeignKey("PatientId")] // Doesn't get stored in the database
        internal virtual PgDbPatient Patient { get; set; }

        /// <summary>
        /// Starts empty, so tests can be added before the session is saved. Each PgDbTest links
        /// back through its SessionId column.
        /// </summary>
        public virtual ICollection<PgDbTest> Tests { get; set; } = new HashSet<PgDbTest>();
    }
}

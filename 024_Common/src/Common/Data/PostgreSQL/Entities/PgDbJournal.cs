using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.PostgreSQL.Entities
{
    [Table("Journals")]
    class PgDbJournal
    {
        #region Primary Key

        [Key]
        [Column]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        #endregion // Primary Key

        /// <summary>
        /// Dates are stored as text up to 40 characters, not as a date type, so they sort and
        /// compare as strings.
        /// </summary>
        [Column]
        [MaxLength(40)]
        public string CreatedDate { get; set; }

        [Column]
        public byte[] Data { get; set; }

        [Column]
        public int? Active { get; set; }

        #region Database Foreign Keys
        // In the database, this will be a foreign key
        [Column]
        [Index]
        public int PatientId { get; set; }

        // This doesn't get stored in the database, so
        // the correct way to set this is to set PatientId instead.
        [ForeignKey("PatientId")]
        virtual internal PgDbPatient Patient { get; set; }
        #endregion // Database Foreign Keys
    }
}

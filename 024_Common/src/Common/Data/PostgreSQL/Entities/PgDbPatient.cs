/*
 * Maps one row of the Patients table. It has a database-generated integer key, a Guid, text
 * columns capped by MaxLength, and nullable DateOfBirth, Gender and Status. Sessions and Journals
 * are navigation collections that start as empty HashSets, so rows can be added without a null
 * check. PgDbSession and PgDbJournal rows point back to a patient through their own PatientId
 * columns. PgMapper copies values between this entity and PgPatient in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.PostgreSQL.Entities
{
    [Table("Patients")]
    class PgDbPatient
    {
        #region Primary Key

        [Key]
        [Column]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        #endregion

        [Column]
        public Guid Guid { get; set; }

        [Column]
        public bool Active { get; set; }

        /// <summary>
        /// Created and updated dates are stored as text of at most 40 characters. DateOfBirth is
        /// the only DateTime column on this table.
        /// </summary>
        [Column]
        [MaxLength(40)]
        public string CreatedDate { get; set; }

        [Column]
        [MaxLength(40)]
        public string UpdatedDate  {get; set; }

        [Column]
        [MaxLength(255)]
        public string FirstName { get; set; }

        [Column]
        [MaxLength(255)]
        public string LastName { get; set; }

        [Column]
        [MaxLength(255)]
        public string MiddleName { get; set; }

        [Column]
        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Nullable, so a patient saved without a gender reads back as null rather than 0.
        /// </summary>
        [Column]
        public int? Gender { get; set; }

        [Column]
        [MaxLength(255)]
        public string SSN { get; set; }   // Social Security number

        [Column]
        [MaxLength(255)]
        public string PatientNo { get; set; }

        #region Address

        [Column]
        [MaxLength(255)]
        public string Address1 { get; set; }

        [Column]
        [MaxLength(255)]
        public string Address2 { get; set; }

        [Column]
        [MaxLength(128)]
        public string City { get; set; }

        [Column]
        [MaxLength(128)]
        public string State { get; set; }

        [Column]
        [MaxLength(80)]
        public string ZipCode { get; set; }

        [Column]
        [MaxLength(255)]
        public string Municipal { get; set; }

        [Column]
        [MaxLength(128)]
        public string Country { get; set; }

        #endregion // Address

        #region Contact

        [Column]
        [MaxLength(255)]
        public string Email { get; set; }

        [Column]
        [MaxLength(80)]
        public string HomePhone { get; set; }

        [Column]
        [MaxLength(80)]
        public string MobilePhone { get; set; }

        [Column]
        [MaxLength(255)]
        public string CreatedBy { get; set; }

        [Column]
        [MaxLength(255)]
        public string Physician { get; set; }

        #endregion //Contact

        /// <summary>
        /// Nullable like Gender; a missing status stays null rather than becoming 0.
        /// </summary>
        [Column]
        public int? Status { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// Not a Column. Entity Framework fills it from the PgDbSession rows whose PatientId equals
        /// this Id. Virtual lets Entity Framework override it, for example to load it lazily.
        /// </summary>
        public virtual ICollection<PgDbSession> Sessions { get; set; } = new HashSet<PgDbSession>();
        public virtual ICollection<PgDbJournal> Journals { get; set; } = new HashSet<PgDbJournal>();
    }
}

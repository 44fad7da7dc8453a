/*
 * Entity Framework code-first classes that map the Admin, Patient, Session, Test and Journals
 * tables. A patient owns sessions and journals, and a session owns tests, each linked by a
 * foreign-key property plus a virtual navigation property. Patient and session dates are kept as
 * 14-character strings, while journals use DateTime columns. Test and journal rows carry their
 * payload as raw byte arrays, and the admin table holds a version number, flags and a free-form
 * data string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Common.Data.SQLExpress.EF
{
	[Table("Admin")]
	public class EfAdmin
	{
		/// <summary>
		/// Matches the default of Version below, so a freshly created admin row already carries the
		/// current version.
		/// </summary>
		public const int CurrentVersion = 2;

		/// <summary>
		/// A new instance starts with Id 1 as well as the DefaultValue attribute, so every admin
		/// row built in code targets key 1 unless it is set otherwise.
		/// </summary>
		[Column, Key, DefaultValue(1)]
		public int Id { get; set; } = 1;

		[Column]
		public int Version { get; set; } = 2;

		[Column]
		public int Flags { get; set; }

		[Column]
		public string Data { get; set; }
	}

	[Table("Patient")]
	public class EfPatient
	{
		[Column, Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Column]
		public Guid? UniqueId { get; set; }

		[Column]
		public bool Active { get; set; }

		/// <summary>
		/// Fourteen characters fit a timestamp written as digits only, year through seconds.
		/// </summary>
		[Column, MaxLength(14)]
		public string CreateDate { get; set; }

		[Column, MaxLength(14)]
		public string UpdateDate { get; set; }

		[Column, MaxLength(14)]
		public string Birthdate { get; set; }

		[Column]
		public int? Gender { get; set; }

		[Column, MaxLength(255)]
		public string FirstName { get; set; }

		[Column, MaxLength(255)]
		public string LastName { get; set; }

		[Column, MaxLength(255)]
		public string MiddleName { get; set; }

		[Column, MaxLength(255)]
		public string Address { get; set; }

		[Column, MaxLength(255)]
		public string Address2 { get; set; }

		[Column, MaxLength(80)]
		public string ZipCode { get; set; }

		[Column, MaxLength(128)]
		public string City { get; set; }

		[Column, MaxLength(128)]
		public string State { get; set; }

		[Column, MaxLength(128)]
		public string County { get; set; }

		[Column, MaxLength(128)]
		public string Country { get; set; }

		[Column, MaxLength(80)]
		public string Telephone { get; set; }

		[Column, MaxLength(80)]
		public string Mobile { get; set; }

		[Column, MaxLength(255)]
		public string Email { get; set; }

		/// <summary>
		/// The SSN property is stored in the column named Pid, so raw SQL must use that name.
		/// </summary>
		[Column("Pid"), MaxLength(255)]
		public string SSN { get; set; }

		[Column, MaxLength(255)]
		public string Number { get; set; }

		[Column, MaxLength(255)]
		public string Physician { get; set; }

		[Column, MaxLength(255)]
		public string CreatedBy { get; set; }

		[Column]
		public string Remarks { get; set; }

		/// <summary>
		/// These collections have no initializer, unlike EfSession.Tests, so they can be null on an
		/// instance created with new.
		/// </summary>
		public virtual ICollection<EfSession> Sessions { get; set; }
		public virtual ICollection<EfJournal> Journals { get; set; }
	}

	[Table("Session")]
	public class EfSession
	{
		[Column, Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Column]
		public int? EarSideId { get; set; }

		/// <summary>
		/// Nullable in the class, but the Fluent mapping in SelviTixDbContext marks Patient as
		/// required.
		/// </summary>
		[Column("Patient_Id"), Index]
		public int? PatientId { get; set; }

		[ForeignKey("PatientId")]
		public virtual EfPatient Patient { get; set; }

		[Column("Module_Id")]
		public Guid? ModuleId { get; set; }

		/// <summary>
		/// Written with the yyyyMMddHHmmss format by the session class, which is exactly 14
		/// characters.
		/// </summary>
		[Column, MaxLength(14)]
		public string CreateDate { get; set; }

		[Column, MaxLength(14)]
		public string UpdateDate { get; set; }

		[Column, MaxLength(128)]
		public string SessionName { get; set; }

		[Column("Session_Description")]
		public string SessionDescription { get; set; }

		[Column("Major_Version")]
		public int? MajorVersion { get; set; }

		[Column("Minor_Version")]
		public int? MinorVersion { get; set; }

        /// <summary>
        /// Starts as an empty set so tests can be added to a new session before it has been saved
        /// or loaded.
        /// </summary>
        public virtual ICollection<EfTest> Tests { get; set; } = new HashSet<EfTest>();
    }

	[Table("Test")]
	public class EfTest
	{
		[Column, Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		/// <summary>
		/// Non-nullable, so every test must belong to a session, and the index serves the
		/// per-session queries.
		/// </summary>
		[Column, Index]
		public int SessionId { get; set; }

		[ForeignKey("SessionId")]
		public virtual EfSession Session { get; set; }

		[Column, MaxLength(128)]
		public string TestName { get; set; }

		[Column]
		public string TestSettings { get; set; }

		/// <summary>
		/// Holds the serialized data set and is stored in the TestData column.
		/// </summary>
		[Column("TestData")]
		public byte[] Data { get; set; }

		[Column]
		public int? EarSideId { get; set; }
	}

	[Table("Journals")]
	public class EfJournal
	{
		[Column("JournalId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		/// <summary>
		/// Non-nullable link to the owning patient, which is required and cascades on delete in the
		/// context's model.
		/// </summary>
		[Column]
		public int PatientId { get; set; }

		[Column("JournalData")]
		public byte[] Data { get; set; }

		[Column]
		public bool Active { get; set; }

		/// <summary>
		/// Unlike the string dates on patients and sessions, journal times are stored as DateTime
		/// values.
		/// </summary>
		[Column]
		public DateTime CreatedDate { get; set; }

		[Column]
		public DateTime? UpdatedDate { get; set; }

		[ForeignKey("PatientId")]
		public virtual EfPatient Patient { get; set; }
	}
}

/*
 * Sets up Entity Framework 6 for SQL Server and defines the context that exposes the five entity
 * tables. EfConfiguration installs the SqlClient provider, the default execution strategy and a
 * SQL connection factory, and EnsureRegistered applies that configuration once per process. The
 * context picks one of two connection strings and declares the required relationships with
 * cascading deletes.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;

namespace Common.Data.SQLExpress.EF
{
	public sealed class EfConfiguration : DbConfiguration
	{
		public EfConfiguration()
		{
			SetExecutionStrategy("System.Data.SqlClient", () => new DefaultExecutionStrategy());
			SetProviderServices("System.Data.SqlClient", SqlProviderServices.Instance);
			SetDefaultConnectionFactory(new SqlConnectionFactory());
		}

		/// <summary>
		/// null means registration has not been tried; true or false records the outcome, so later
		/// calls return at once unless force is set.
		/// </summary>
		static bool? m_registrationState;
		public static void EnsureRegistered(bool force = false)
		{
			if (force) m_registrationState = null;
			if (m_registrationState != null) return;

			try
			{
				// Entity Framework accepts a code-based configuration only before it is first
				// used, so a late call throws and is reported with a restart message.
				SetConfiguration(new EfConfiguration());
				m_registrationState = true;
			}
			catch (Exception ex)
			{
				m_registrationState = false;
				throw new Exception("Please restart the application to change database providers.", ex);
			}
		}
	}

	[DbConfigurationType(typeof (EfConfiguration))]
	internal class SelviTixDbContext : DbContext
	{
		/// <summary>
		/// true selects ConnectionStringBuilder.NewConnectionString, false selects the usual
		/// ConnectionString used by the parameterless constructor.
		/// </summary>
		public SelviTixDbContext(bool newConnectionString) : base(newConnectionString ? ConnectionStringBuilder.NewConnectionString : ConnectionStringBuilder.ConnectionString)
		{
		}

		public SelviTixDbContext() : base(ConnectionStringBuilder.ConnectionString)
		{
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// Admin
			modelBuilder.Entity<EfAdmin>().HasKey(s => s.Id);

			// Deleting a patient removes its sessions, and through the Test mapping below, their
			// tests as well.
			modelBuilder.Entity<EfSession>().HasKey(s => s.Id)
				.HasRequired(s => s.Patient)
				.WithMany(p => p.Sessions)
				.HasForeignKey(s => s.PatientId)
				.WillCascadeOnDelete();

			// Journals are also required children of a patient and are removed with it.
			modelBuilder.Entity<EfJournal>().HasKey(j => j.Id)
				.HasRequired(s => s.Patient)
				.WithMany(p => p.Journals)
				.HasForeignKey(s => s.PatientId)
				.WillCascadeOnDelete();


			// Unlink depends on this cascade: removing a session row also deletes its test rows.
			modelBuilder.Entity<EfTest>().HasKey(j => j.Id)
				.HasRequired(t => t.Session)
				.WithMany(s => s.Tests)
				.HasForeignKey(t => t.SessionId)
				.WillCascadeOnDelete();
		}

		public virtual DbSet<EfAdmin> Admin { get; set; }

		public virtual DbSet<EfPatient> Patients { get; set; }

		public virtual DbSet<EfSession> Sessions { get; set; }

		public virtual DbSet<EfTest> Tests { get; set; }

		public virtual DbSet<EfJournal> Journals { get; set; }
	}
}

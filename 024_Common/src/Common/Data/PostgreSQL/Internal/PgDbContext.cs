/*
 * Entity Framework 6 context over the patient, session, journal, test and admin tables in the
 * public schema, bound to PgDbConfiguration by its attribute. Constructors take either an explicit
 * connection string or the cached one from ConnectionStringBuilder, and can open the connection at
 * once. The model wires required foreign keys with cascade delete, so removing a patient removes
 * its sessions and journals, and removing a session removes its tests. SaveChanges logs validation
 * failures in readable form before rethrowing. PgCatalogDbContext is a bare context that owns a
 * fresh NpgsqlConnection.
 */
using Common.Data.PostgreSQL.Entities;
using Common.SuiteTools;
using Npgsql;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Data.PostgreSQL.Internal
{
    [DbConfigurationType(typeof(PgDbConfiguration))]
    internal class PgDbContext : DbContext
    {
        public PgDbContext(string connectionString)
            : base(connectionString)
        {
            ConnectionString = connectionString;
        }

        public PgDbContext()
            : this(false)
        {
            ConnectionString = ConnectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Called directly, this constructor leaves ConnectionString unset; only the parameterless
        /// path fills it from the cache.
        /// </summary>
        public PgDbContext(bool openConnection)
            : base(ConnectionStringBuilder.ConnectionString)
        {
            if (openConnection)
            {
                this.Connection!.Open();
            }
        }

        public string ConnectionString { get; }
        /// <summary>
        /// Null when the underlying connection is not an NpgsqlConnection.
        /// </summary>
        public NpgsqlConnection? Connection => this.Database.Connection as NpgsqlConnection;
        public bool IsOpen => this.Database.Connection.State == ConnectionState.Open;

        public DbSet<PgDbAdmin> Admin { get; set; } = default!;
        public DbSet<PgDbJournal> Journals { get; set; } = default!;
        public DbSet<PgDbPatient> Patients { get; set; } = default!;
        public DbSet<PgDbSession> Sessions { get; set; } = default!;
        public DbSet<PgDbTest> Tests { get; set; } = default!;

        public void OpenConnection()
        {
            // Any state other than Open leads to an Open call.
            if (this.Database.Connection.State != ConnectionState.Open)
            {
                this.Database.Connection.Open();
            }
        }

        public async Task OpenConnectionAsync(CancellationToken cancellationToken = default)
        {
            if (this.Database.Connection.State == ConnectionState.Open)
            {
                return;
            }

            // The cast throws if the connection is not Npgsql, whereas the Connection property
            // would return null.
            await ((NpgsqlConnection)this.Database.Connection!)
                .OpenAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                // The formatted message goes only to the log; the bare throw rethrows the original
                // exception with its stack.
                ErrorLogger.Log("PostgreSQLInternal", new InvalidOperationException(FormatEntityValidationErrors(e), e));
                throw;
            }
        }

        protected static void ConfigureRelationships(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PgDbSession>()
                .HasKey(s => s.Id)
                .HasRequired(s => s.Patient)
                .WithMany(p => p.Sessions)
                .HasForeignKey(s => s.PatientId)
                .WillCascadeOnDelete(true);

            modelBuilder.Entity<PgDbJournal>()
                .HasKey(j => j.Id)
                .HasRequired(j => j.Patient)
                .WithMany(p => p.Journals)
                .HasForeignKey(j => j.PatientId)
                .WillCascadeOnDelete(true);

            modelBuilder.Entity<PgDbTest>()
                .HasKey(t => t.Id)
                .HasRequired(t => t.Session)
                .WithMany(s => s.Tests)
                .HasForeignKey(t => t.SessionId)
                .WillCascadeOnDelete(true);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("public");
            ConfigureRelationships(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }

        private static string FormatEntityValidationErrors(DbEntityValidationException e)
        {
            var sb = new StringBuilder();

            foreach (var result in e.EntityValidationErrors)
            {
                // Output looks like "Entity PgDbPatient (Added):" followed by an indented
                // "FirstName: message" line for each failed property.
                sb.AppendLine($"Entity {result.Entry.Entity.GetType().Name} ({result.Entry.State}):");

                foreach (var error in result.ValidationErrors)
                {
                    sb.AppendLine($"  {error.PropertyName}: {error.ErrorMessage}");
                }
            }

            return sb.ToString();
        }
    }

    [DbConfigurationType(typeof(PgDbConfiguration))]
    internal sealed class PgCatalogDbContext : DbContext
    {
        /// <summary>
        /// contextOwnsConnection: true makes disposing the context dispose the connection too.
        /// </summary>
        public PgCatalogDbContext(string connectionString)
            : base(new NpgsqlConnection(connectionString), contextOwnsConnection: true)
        {
        }
    }
}

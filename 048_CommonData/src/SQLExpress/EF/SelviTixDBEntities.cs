/*
 * EF6 DbContext for the database, with one DbSet per entity table. Each new instance takes its
 * connection string from ConnectionStringBuilder.Construct. Callers create a context per operation
 * inside a using block.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class SelviTixDBEntities : DbContext
    {
        public SelviTixDBEntities()
            : base(ConnectionStringBuilder.Construct())
        {
        }
    
        /// <summary>
        /// Throwing UnintentionalCodeFirstException stops EF from building the model by Code First
        /// conventions. The mapping must therefore come from the database-first model that the
        /// connection string refers to.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Clinic> Clinics { get; set; }
        public virtual DbSet<Patient> Patients { get; set; }
        public virtual DbSet<Session> Sessions { get; set; }
        public virtual DbSet<Test> Tests { get; set; }
        public virtual DbSet<TestEar> TestEars { get; set; }
        public virtual DbSet<TestStatu> TestStatus { get; set; }
        public virtual DbSet<Journal> Journals { get; set; }
        public virtual DbSet<Examiner> Examiners { get; set; }
        public virtual DbSet<User> Users { get; set; }
    }
}

using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace DiseaseStateDB
{
    /// <summary>
    /// Database-first context over DiseaseState.db. Its model is the embedded
    /// DiseaseStateDBModel.csdl/.ssdl/.msl, which the connection string names.
    /// </summary>
    public partial class DiseaseStateEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named DiseaseStateEntities from the application's config
        /// file.
        /// </summary>
        public DiseaseStateEntities()
            : base("name=DiseaseStateEntities")
        {
        }

        public DiseaseStateEntities(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Reached only when the connection string lacks the model metadata; a code-first
            // model is refused.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<AffectedParameters> AffectedParameters { get; set; }
        public virtual DbSet<Modules> Modules { get; set; }
        public virtual DbSet<PatientTypes> PatientTypes { get; set; }
        public virtual DbSet<States> States { get; set; }
        public virtual DbSet<Variables> Variables { get; set; }
    }
}

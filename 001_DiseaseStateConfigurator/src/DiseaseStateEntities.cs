/*
 * Entity Framework context exposing the five tables as DbSets. Its connection comes from the
 * configuration entry named DiseaseStateEntities, and the view model installs the SQLite
 * configuration before creating one.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace DiseaseStateConfigurator
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public partial class DiseaseStateEntities : DbContext
    {
        public DiseaseStateEntities()
            : base("name=DiseaseStateEntities")
        {
        }
       
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops a Code First model from being built, so the model must come from
            // the metadata the connection string names.
            throw new UnintentionalCodeFirstException();
        }
       
        public virtual DbSet<AffectedParameter> AffectedParameters { get; set; }
        public virtual DbSet<Module> Modules { get; set; }
        public virtual DbSet<PatientType> PatientTypes { get; set; }
        public virtual DbSet<State> States { get; set; }
        public virtual DbSet<Variable> Variables { get; set; }
        
    }
}

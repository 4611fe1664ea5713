using System.Collections.ObjectModel;

namespace DiseaseStateDB
{
    public partial class PatientTypes
    {
        public PatientTypes()
        {
            this.States = new ObservableCollection<States>();
        }

        public long PatientTypeID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// File name of the type's baseline model in the simulator's vars\scenarios folder.
        /// </summary>
        public string NormalVR3 { get; set; }
        /// <summary>
        /// Nonzero marks a type shipped with the database, which is not to be removed.
        /// </summary>
        public long Immutable { get; set; }

        public virtual ObservableCollection<States> States { get; set; }
    }
}

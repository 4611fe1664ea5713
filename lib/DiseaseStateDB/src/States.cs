using System.Collections.ObjectModel;

namespace DiseaseStateDB
{
    public partial class States
    {
        public States()
        {
            this.AffectedParameters = new ObservableCollection<AffectedParameters>();
        }

        public long StateID { get; set; }
        public string Name { get; set; }
        public string ImageSource { get; set; }
        public long PatientTypeID { get; set; }
        /// <summary>
        /// 1 for the states shipped with the database, 0 for the user's own.
        /// </summary>
        public long Immutable { get; set; }
        /// <summary>
        /// The state this one was made from, when it was saved from another.
        /// </summary>
        public long? PatTypStateID { get; set; }

        public virtual PatientTypes PatientTypes { get; set; }
        public virtual ObservableCollection<AffectedParameters> AffectedParameters { get; set; }
    }
}

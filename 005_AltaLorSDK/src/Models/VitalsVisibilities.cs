/*
 * Holds four on/off flags, Ecg, Bp, SpO2 and EtCo2, under an integer id, and lists the
 * PatientConditionVitals rows that use this combination, in a set that starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsVisibilities
    {
        public VitalsVisibilities()
        {
            PatientConditionVitals = new HashSet<PatientConditionVitals>();
        }

        public int VitalsVisibilitiesId { get; set; }
        public bool Ecg { get; set; }
        public bool Bp { get; set; }
        public bool SpO2 { get; set; }
        public bool EtCo2 { get; set; }

        public virtual ICollection<PatientConditionVitals> PatientConditionVitals { get; set; }
    }
}

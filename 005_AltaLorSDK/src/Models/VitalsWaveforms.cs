/*
 * Holds a nullable integer id for each of Ecg, Bp, SpO2 and EtCo2, where null leaves that channel
 * without a value, and lists the patient conditions that use it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsWaveforms
    {
        public VitalsWaveforms()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid VitalsWaveformsId { get; set; }
        public int? Ecg { get; set; }
        public int? Bp { get; set; }
        public int? SpO2 { get; set; }
        public int? EtCo2 { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

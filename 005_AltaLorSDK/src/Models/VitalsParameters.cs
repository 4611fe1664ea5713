/*
 * Stores one set of vital signs, HeartRate, Systolic, Diastolic, Spo2, Etco2, Rr and Temp, as
 * nullable doubles where null means no value, and lists the patient conditions that use it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsParameters
    {
        public VitalsParameters()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid VitalsParametersId { get; set; }
        public double? HeartRate { get; set; }
        public double? Systolic { get; set; }
        public double? Diastolic { get; set; }
        public double? Spo2 { get; set; }
        public double? Etco2 { get; set; }
        public double? Rr { get; set; }
        public double? Temp { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

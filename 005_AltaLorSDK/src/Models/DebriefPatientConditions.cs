/*
 * Stores a patient condition snapshot as a string, stamped with a Time within its debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefPatientConditions
    {
        public Guid DebriefId { get; set; }
        public string PatientConditionObject { get; set; }
        public double Time { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

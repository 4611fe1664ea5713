/*
 * Links one immunization to one patient by Guid keys, and holds both referenced objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class ImmunizationToPatientMapping
    {
        public Guid ImmunizationId { get; set; }
        public Guid PatientId { get; set; }

        public virtual Immunizations Immunization { get; set; }
        public virtual Patients Patient { get; set; }
    }
}

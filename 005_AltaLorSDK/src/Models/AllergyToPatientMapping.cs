/*
 * Join row pairing one allergy with one patient by their ids, with navigation to both.
 */
using System;

#nullable disable

namespace AltaLor.SDK.Models
{
    public class AllergyToPatientMapping
    {
        public Guid AllergyId { get; set; }
        public Guid PatientId { get; set; }

        public virtual Allergies Allergy { get; set; }
        public virtual Patients Patient { get; set; }
    }
}

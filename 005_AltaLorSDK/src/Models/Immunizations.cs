/*
 * An immunization name and note keyed by a Guid, with the patient mappings that include it, in a
 * set created empty on construction.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class Immunizations
    {
        public Immunizations()
        {
            ImmunizationToPatientMapping = new HashSet<ImmunizationToPatientMapping>();
        }

        public Guid ImmunizationId { get; set; }
        public string Immunization { get; set; }
        public string Note { get; set; }

        public virtual ICollection<ImmunizationToPatientMapping> ImmunizationToPatientMapping { get; set; }
    }
}

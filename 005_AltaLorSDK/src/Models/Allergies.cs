/*
 * Entity for one allergy: an id, its name, a note, and the mapping rows that link it to patients.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace AltaLor.SDK.Models
{
    public class Allergies
    {
        public Allergies()
        {
            // Starts non-null so mappings can be added at once.
            AllergyToPatientMapping = new HashSet<AllergyToPatientMapping>();
        }

        public Guid AllergyId { get; set; }
        public string Allergy { get; set; }
        public string Note { get; set; }

        public virtual ICollection<AllergyToPatientMapping> AllergyToPatientMapping { get; set; }
    }
}

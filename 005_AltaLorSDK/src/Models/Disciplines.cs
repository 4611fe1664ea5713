/*
 * A discipline description with an optional default flag, listing the scenario mappings that
 * select it, in a set that starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class Disciplines
    {
        public Disciplines()
        {
            DisciplinesToScenarioMapping = new HashSet<DisciplinesToScenarioMapping>();
        }

        public int DisciplineId { get; set; }
        public string Description { get; set; }
        public bool? IsDefault { get; set; }

        public virtual ICollection<DisciplinesToScenarioMapping> DisciplinesToScenarioMapping { get; set; }
    }
}

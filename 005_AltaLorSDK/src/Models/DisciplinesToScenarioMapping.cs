/*
 * Links a discipline to a scenario information record. IsChecked is nullable, so it can be unset
 * rather than false.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DisciplinesToScenarioMapping
    {
        public Guid ScenarioInfoId { get; set; }
        public int DisciplineId { get; set; }
        public bool? IsChecked { get; set; }

        public virtual Disciplines Discipline { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

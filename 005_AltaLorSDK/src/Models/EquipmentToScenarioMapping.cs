/*
 * Links an equipment item by its integer id to a scenario by Guid, and holds both referenced
 * objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class EquipmentToScenarioMapping
    {
        public int EquipmentId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual Equipment Equipment { get; set; }
        public virtual Scenarios Scenario { get; set; }
    }
}

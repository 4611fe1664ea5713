/*
 * Links a documentation form, by its integer id, to a scenario by Guid, and holds both referenced
 * objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DocumentationToScenarioMapping
    {
        public int DocumentationId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual DocumentationForms Documentation { get; set; }
        public virtual Scenarios Scenario { get; set; }
    }
}

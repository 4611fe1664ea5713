/*
 * Pairs an available diagnostic id with a scenario Guid; only the scenario object is referenced.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DiagnosticsToScenarioMapping
    {
        public int DiagnosticAvailableId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual Scenarios Scenario { get; set; }
    }
}

/*
 * Pairs a debriefing question id with a scenario Guid; only the scenario object is referenced.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefingQuestionToScenarioMapping
    {
        public int DebriefingQuestionId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual Scenarios Scenario { get; set; }
    }
}

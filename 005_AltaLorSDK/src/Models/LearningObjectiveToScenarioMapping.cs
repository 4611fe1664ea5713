/*
 * Links a learning objective to a scenario information record, with a nullable Order value for
 * that pairing.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class LearningObjectiveToScenarioMapping
    {
        public Guid ScenarioInfoId { get; set; }
        public Guid ObjectiveId { get; set; }
        public int? Order { get; set; }

        public virtual LearningObjectives Objective { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

/*
 * Links a learning goal to a scenario information record, with a nullable Order value for that
 * pairing.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class LearningGoalsToScenarioMapping
    {
        public Guid LearningGoalId { get; set; }
        public Guid ScenarioInfoId { get; set; }
        public int? Order { get; set; }

        public virtual LearningGoals LearningGoal { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

/*
 * A learning goal's text and note, keyed by a Guid, with its scenario mappings in a set created
 * empty on construction.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class LearningGoals
    {
        public LearningGoals()
        {
            LearningGoalsToScenarioMapping = new HashSet<LearningGoalsToScenarioMapping>();
        }

        public Guid GoalId { get; set; }
        public string Goal { get; set; }
        public string Note { get; set; }

        public virtual ICollection<LearningGoalsToScenarioMapping> LearningGoalsToScenarioMapping { get; set; }
    }
}

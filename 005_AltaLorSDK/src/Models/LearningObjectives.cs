/*
 * A learning objective's text and note, keyed by a Guid, with its scenario mappings in a set
 * created empty on construction.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class LearningObjectives
    {
        public LearningObjectives()
        {
            LearningObjectiveToScenarioMapping = new HashSet<LearningObjectiveToScenarioMapping>();
        }

        public Guid ObjectiveId { get; set; }
        public string Objective { get; set; }
        public string Note { get; set; }

        public virtual ICollection<LearningObjectiveToScenarioMapping> LearningObjectiveToScenarioMapping { get; set; }
    }
}

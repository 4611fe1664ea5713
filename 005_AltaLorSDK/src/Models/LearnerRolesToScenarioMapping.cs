/*
 * Pairs a learner role with a scenario information record, and adds a free-text Value and a
 * Checked flag for that pairing.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class LearnerRolesToScenarioMapping
    {
        public Guid ScenarioInfoId { get; set; }
        public Guid LearnerRoleId { get; set; }
        public string Value { get; set; }
        public bool Checked { get; set; }

        public virtual LearnerRoles LearnerRole { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

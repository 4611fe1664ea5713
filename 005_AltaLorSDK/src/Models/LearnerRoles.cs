/*
 * A learner role with a note, a nullable default flag and an optional default order. It lists the
 * role's scenario mappings in a set that starts empty, so callers can add without a null check.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class LearnerRoles
    {
        public LearnerRoles()
        {
            LearnerRolesToScenarioMapping = new HashSet<LearnerRolesToScenarioMapping>();
        }

        public Guid LearnerRoleId { get; set; }
        public string Role { get; set; }
        public string Note { get; set; }
        public bool? IsDefault { get; set; }
        public int? DefaultOrder { get; set; }

        public virtual ICollection<LearnerRolesToScenarioMapping> LearnerRolesToScenarioMapping { get; set; }
    }
}

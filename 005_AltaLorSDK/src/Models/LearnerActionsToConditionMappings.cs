/*
 * Links a learner action to a patient condition by Guid keys, and carries both referenced objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class LearnerActionsToConditionMappings
    {
        public Guid LearnerActionId { get; set; }
        public Guid PatientConditionId { get; set; }

        public virtual LearnerActions LearnerAction { get; set; }
        public virtual PatientConditions PatientCondition { get; set; }
    }
}

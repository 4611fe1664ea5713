/*
 * Defines a learner action. It has a shared description, a desired value or a start-to-end range,
 * latching and negative flags, and three automation flags with three optional integer selectors.
 * It links to the debrief records, condition mappings and condition connections that reference it,
 * and all three sets start empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class LearnerActions
    {
        public LearnerActions()
        {
            DebriefLearnerActions = new HashSet<DebriefLearnerActions>();
            LearnerActionsToConditionMappings = new HashSet<LearnerActionsToConditionMappings>();
            PatientConditionConnections = new HashSet<PatientConditionConnections>();
        }

        public Guid LearnerActionId { get; set; }
        /// <summary>
        /// DescriptionId is the integer key paired with the Description object declared further
        /// down.
        /// </summary>
        public int DescriptionId { get; set; }
        public string Note { get; set; }
        public double? DesiredValue { get; set; }
        /// <summary>
        /// HasRange marks whether RangeStart and RangeEnd apply. All three values next to it are
        /// nullable, so an unset bound reads as null, not zero.
        /// </summary>
        public bool HasRange { get; set; }
        public double? RangeStart { get; set; }
        public double? RangeEnd { get; set; }
        public bool IsLatching { get; set; }
        public bool IsNegative { get; set; }
        /// <summary>
        /// The three automation flags are followed by three nullable integer selectors:
        /// VentSetting, ManikinSensor and DataParameter. Each selector may be null when no value is
        /// stored.
        /// </summary>
        public bool VentAutomated { get; set; }
        public bool DataAutomated { get; set; }
        public bool ManikinAutomated { get; set; }
        public int? VentSetting { get; set; }
        public int? ManikinSensor { get; set; }
        public int? DataParameter { get; set; }
        public bool IsDefault { get; set; }

        public virtual LearnerActionDescriptions Description { get; set; }
        public virtual ICollection<DebriefLearnerActions> DebriefLearnerActions { get; set; }
        public virtual ICollection<LearnerActionsToConditionMappings> LearnerActionsToConditionMappings { get; set; }
        public virtual ICollection<PatientConditionConnections> PatientConditionConnections { get; set; }
    }
}

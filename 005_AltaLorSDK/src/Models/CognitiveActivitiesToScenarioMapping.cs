/*
 * Links one cognitive activity to one scenario information record by their Guid keys, and also
 * holds both referenced objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class CognitiveActivitiesToScenarioMapping
    {
        public Guid CognitiveActivityId { get; set; }
        public Guid ScenarioInfoId { get; set; }

        public virtual CognitiveActivities CognitiveActivity { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

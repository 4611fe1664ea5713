/*
 * Joins a scenario, by Guid, to a simulator task, by integer id, and exposes both linked objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public partial class SimulatorTaskToScenarioMapping
    {
        public int SimulatorTaskId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual Scenarios Scenario { get; set; }
        public virtual SimulatorTaskTrainersNeeded SimulatorTask { get; set; }
    }
}

/*
 * Describes one simulator task by integer id, text and note, and keeps its mapping rows to
 * scenarios in a set that starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class SimulatorTaskTrainersNeeded
    {
        public SimulatorTaskTrainersNeeded()
        {
            SimulatorTaskToScenarioMapping = new HashSet<SimulatorTaskToScenarioMapping>();
        }

        public int TaskId { get; set; }
        public string SimulatorTaskNeeded { get; set; }
        public string Note { get; set; }

        public virtual ICollection<SimulatorTaskToScenarioMapping> SimulatorTaskToScenarioMapping { get; set; }
    }
}

using System;
using System.Collections.Generic;
using static AltaLor.SDK.Models.Scenarios;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        public Guid GetScenarioId()
        {
            return _scenarioControl.CurrentScenario.ScenarioId;
        }

        /// <summary>
        /// List Remove drops only the first equal item and silently does nothing if it is absent;
        /// equality depends on the mapping type.
        /// </summary>
        public void RemovePsychomotorSkillsToScenarioMapping(Models.PsychomotorSkillsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.PsychomotorSkillsToScenarioMapping.Remove(mapping);
        }

        public void RemoveCognitiveActivitiesToScenarioMapping(Models.CognitiveActivitiesToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.CognitiveActivitiesToScenarioMapping.Remove(mapping);
        }

        public void RemovePrebriefChecklistToScenarioMapping(Models.PrebriefChecklistToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.PrebriefChecklistToScenarioMapping.Remove(mapping);
        }

        /// <summary>
        /// Removing a missing mapping is a no-op with no error or return value to detect it.
        /// </summary>
        public void RemoveLearningGoalsToScenarioMapping(Models.LearningGoalsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningGoalsToScenarioMapping.Remove(mapping);
        }

        public void RemoveLearningObjectiveToScenarioMapping(Models.LearningObjectiveToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningObjectiveToScenarioMapping.Remove(mapping);
        }

        /// <summary>
        /// As with the other removals, nothing here flags the scenario as unsaved.
        /// </summary>
        public void RemoveNonMedicalPropToScenarioMapping(Models.NonMedicalPropToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.NonMedicalPropToScenarioMapping.Remove(mapping);
        }
    }
}

using System;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        public Guid GetScenarioInfoId()
        {
            return _scenarioControl.CurrentScenario.ScenarioInfo.ScenarioInfoId;
        }

        /// <summary>
        /// Adds to the current scenario's list without a duplicate check, so adding the same
        /// mapping twice stores it twice.
        /// </summary>
        public void AddPsychomotorSkillsToScenarioMapping(Models.PsychomotorSkillsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.PsychomotorSkillsToScenarioMapping.Add(mapping);
        }

        public void AddCognitiveActivitiesToScenarioMapping(Models.CognitiveActivitiesToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.CognitiveActivitiesToScenarioMapping.Add(mapping);
        }

        public void AddPrebriefChecklistToScenarioMapping(Models.PrebriefChecklistToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.PrebriefChecklistToScenarioMapping.Add(mapping);
        }

        /// <summary>
        /// No check for an existing equal mapping; the caller must avoid duplicates.
        /// </summary>
        public void AddLearningGoalsToScenarioMapping(Models.LearningGoalsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningGoalsToScenarioMapping.Add(mapping);
        }

        public void AddLearningObjectiveToScenarioMapping(Models.LearningObjectiveToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningObjectiveToScenarioMapping.Add(mapping);
        }

        /// <summary>
        /// Appends directly; nothing marks the scenario as modified here, so updateScenarioMetadata
        /// must be called separately.
        /// </summary>
        public void AddNonMedicalPropToScenarioMapping(Models.NonMedicalPropToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.NonMedicalPropToScenarioMapping.Add(mapping);
        }
    }
}

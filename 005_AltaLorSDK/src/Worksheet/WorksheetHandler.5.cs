using System;
using System.Linq;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);
        public event DataReceivedEvent OnDataReceived;
        private readonly ScenarioControl _scenarioControl;
        private readonly SettingsControl _settingsControl;

        public WorksheetHandler(ScenarioControl scenarioControl, SettingsControl settingsControl)
        {
            _scenarioControl = scenarioControl;
            _settingsControl = settingsControl;
        }

        /// <summary>
        /// Retrieves the current scenario associated with the scenario control.
        /// </summary>
        /// <returns>The current scenario.</returns>
        public Scenarios GetCurrentScenario()
        {
             return _scenarioControl.CurrentScenario;
        }

        /// <summary>
        /// Retrieves the information about the current scenario.
        /// </summary>
        /// <returns>The information about the current scenario.</returns>
        public ScenarioInformation GetCurrentScenarioInformation()
        {
            return _scenarioControl.CurrentScenario.ScenarioInfo;
        }

        /// <summary>
        /// Clearing this back-reference on the scenario information, and the patient's below,
        /// breaks the navigation from child to parent; callers rely on that being cleared before it
        /// is used further.
        /// </summary>
        public void SetCurrentScenarioInformationScenariosToNull()
        {
            _scenarioControl.CurrentScenarioInformation.Scenarios = null;
        }
        public void SetCurrentPatientScenariosToNull()
        {
            _scenarioControl.CurrentPatient.Scenarios = null;
        }

        /// <summary>
        /// Get the patient information from the current local scenario worksheet
        /// </summary>
        public Patients GetCurrentPatient()
        {
            return _scenarioControl.CurrentPatient;
        }

        /// <summary>
        /// Matches on SettingEnvironment1; returns null when none match and throws if several share
        /// the value.
        /// </summary>
        public SettingEnvironmentToScenarioMapping GetSettingEnvironmentToScenarioMapping(string DbField)
        {
            var learnerRole = _scenarioControl.CurrentScenarioInformation.SettingEnvironmentToScenarioMapping.SingleOrDefault(x => x.SettingEnvironment.SettingEnvironment1 == DbField);
            return learnerRole;
        }

        /// <summary>
        /// Raises the update event first and only then stamps DateModified and clears Saved, so
        /// handlers see the old Saved flag on the scenario while the event args already report
        /// IsSaved false.
        /// </summary>
        public void updateScenarioMetadata()
        {
            // Local time is used for both the event and DateModified so the two stamps are
            // identical.
            DateTime currentTime = DateTime.Now;
            SDKDataReceivedEventArgs sdkDataReceivedEventArgs = new SDKDataReceivedEventArgs()
            {
                UpdatedTime = currentTime,
                IsSaved = false,
                ScenarioId = _scenarioControl.CurrentScenario.ScenarioId,
                CallType = "DbApiCall",
                MethodName = "UpdateScenarioMetaData"
            };
                OnDataReceived?.Invoke(sdkDataReceivedEventArgs);
            _scenarioControl.CurrentScenario.DateModified = currentTime;
            _scenarioControl.CurrentScenario.Saved = false;
        }
    }
}

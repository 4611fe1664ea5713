/*
 * Argument objects passed with SDK events, each holding the values a handler needs to store or
 * react to a change. Constructors copy their arguments into public fields as given, so a null
 * argument reaches handlers as null. SDKSimStartedEventArgs does not derive from EventArgs and is
 * filled through property setters instead, pairing a payload with a call type and method name.
 */
using AltaLor.SDK.DTO;
using System;

namespace AltaLor.SDK.FunctionClasses
{
    public class StorePatientConditionArgs : EventArgs
    {
        public PatientConditionDTO ActivatedPatientCondition;
        public StorePatientConditionArgs(PatientConditionDTO patientCondition)
        {
            ActivatedPatientCondition = patientCondition;
        }
    }
    public class StoreScenarioArgs : EventArgs
    {
        public ScenarioDiagramDTO ScenarioDiagram;
        public ScenarioInfoDTO ScenarioInfo;
        public ScenarioWorksheetDTO Worksheet;
        public StoreScenarioArgs(ScenarioDiagramDTO scenarioDiagram, ScenarioInfoDTO scenarioInfo, ScenarioWorksheetDTO worksheet)
        { 
            ScenarioDiagram = scenarioDiagram;
            ScenarioInfo = scenarioInfo;
            Worksheet = worksheet;
        }
    }
    public class StoreLearnerActionArgs : EventArgs
    {
        public Guid LearnerActionId;
        public bool Completed;
        public StoreLearnerActionArgs(Guid learnerActionId, bool completed)
        {
            LearnerActionId = learnerActionId;
            Completed = completed;
        }
    }

    public class SDKSimStartedEventArgs
    {
        public object Data { get; set; }
        public string CallType { get; set; }
        public string MethodName { get; set; }
    }

    
}

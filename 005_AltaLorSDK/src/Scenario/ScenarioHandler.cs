/*
 * Manages the scenario being edited or run, keeping all state on one shared ScenarioControl: the
 * current scenario, its ids, the worksheet and the list of checked learner actions. Each change is
 * announced through the static OnDataReceived event. Get or NewScenario must establish
 * CurrentScenario first, because the editing methods (Paste, DeleteCondition, MoveCondition,
 * AddPhase) dereference it and then call updateScenarioMetadata and RefreshScenario. Opening a
 * stored scenario goes through CreateTemp, which rekeys the whole scenario graph in place and
 * keeps the old keys in Original* fields. Before most payloads are raised, navigation
 * back-references are nulled, and they are restored or re-linked only afterwards.
 */
using AltaLor.RespiScopeLib;
using AltaLor.SDK.API;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using AltaLor.SDK.Sounds;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace AltaLor.SDK.Scenario
{
    /// <summary>
    /// Instances hold only references to the two controls, so any handlers built on the same
    /// ScenarioControl see and change the same scenario.
    /// </summary>
    public class ScenarioHandler
    {
        /// <summary>
        /// Public so callers can read the control this handler edits; readonly fixes the reference,
        /// not the state inside the control.
        /// </summary>
        public readonly ScenarioControl _scenarioControl;
        /// <summary>
        /// Used only to pass users on in SetUser.
        /// </summary>
        private readonly SettingsControl _settingsControl;

        /// <summary>
        /// Signature shared by every event wired in EventSubscriber, so one handler method can
        /// receive payloads from all of them.
        /// </summary>
        public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);

        /// <summary>
        /// Static, so subscribers attach to the type and receive payloads from every
        /// ScenarioHandler instance. Each raise uses ?. so nothing happens when there are no
        /// subscribers. Payloads carry CallType and MethodName strings alongside the data, and
        /// changing those strings changes what subscribers receive.
        /// </summary>
        public static event DataReceivedEvent OnDataReceived;

        public ScenarioHandler(ScenarioControl scenarioControl, SettingsControl settingsControl)
        {
            _scenarioControl = scenarioControl;
            _settingsControl = settingsControl;
            // Replaces the checked learner action list on the shared control, so building a
            // handler discards actions marked through an earlier one.
            _scenarioControl.CheckedLearnerActions = new List<Guid>();
        }
        public void SetUser(List<Users> users)
        {
            _settingsControl.SetUser(users);
        }

        /// <summary>
        /// Attaches one handler to the static events of ten control classes. Delegate combination
        /// does not deduplicate, so calling this twice with the same handler makes it fire twice
        /// per event. This class's own OnDataReceived is not among the ten.
        /// </summary>
        public void EventSubscriber(DataReceivedEvent dataReceivedEvent)
        {
            SoundControl.OnDataReceived += dataReceivedEvent;
            TrendingControl.OnDataReceived += dataReceivedEvent;
            VirtualVentilatorControl_VentSettings.OnDataReceived += dataReceivedEvent;
            ScenarioControl.OnDataReceived += dataReceivedEvent;
            Helper.OnDataReceived += dataReceivedEvent;
            VirtualVentilatorControl_PatientMechanics.OnDataReceived += dataReceivedEvent;
            PeripheralControl.OnDataReceived += dataReceivedEvent;
            TruMonitorControl.OnDataReceived += dataReceivedEvent;
            SettingsControl.OnDataReceived += dataReceivedEvent;
            ASLControl.OnDataReceived += dataReceivedEvent;
        }

        /// <summary>
        /// Loads a scenario for use. A stored one (IsTemp false) is first turned into a temp
        /// scenario by CreateTemp, while one already temp is used as it is. Either way, the phase-1
        /// initial condition is then looked up and published under GetLungModel.
        /// </summary>
        public void Get(Scenarios scenario, List<WorksheetFields> worksheetFields, List<ConnectionTypes> connectionTypes)
        {
            // If CreateTemp throws, CurrentScenario stays null rather than pointing at the
            // previous scenario, because CreateTemp sets it only at its end.
            _scenarioControl.CurrentScenario = null;
            _scenarioControl.Worksheet = worksheetFields;

            PatientConditions firstCondition = null;

            if (!scenario.IsTemp)
            {
                // CreateTemp rewrites the passed object in place, raises CreateTempScenario and
                // already sets CurrentScenario; the next line assigns the same reference again.
                var tempScenario = CreateTemp(scenario, connectionTypes);
                _scenarioControl.CurrentScenario = tempScenario;
                RefreshScenario();
                // Single throws InvalidOperationException unless exactly one condition is both in
                // phase number 1 and marked IsInitial. A condition with a null Phase makes the
                // predicate throw NullReferenceException.
                firstCondition = tempScenario.PatientConditions.Single(condition => condition.Phase.PhaseNumber == 1 && condition.IsInitial == true);
                
            }
            else
            {
                _scenarioControl.CurrentScenario = scenario;
                RefreshScenario();
                firstCondition = scenario.PatientConditions.Single(condition => condition.Phase.PhaseNumber == 1 && condition.IsInitial == true);
            }

            // Carries the initial condition rather than the scenario, under the GetLungModel
            // method name.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = firstCondition, CallType = "DbApiCall", MethodName = "GetLungModel" });

        }

        //  take a specific patient scenario, make a temp copy of that scenario, in order to save local changes to the scenario
        public Scenarios CreateTemp(Scenarios scenario, List<ConnectionTypes> connectionTypes)
        {
            // get original scenario ID, assign to temp Id
            var originalScenarioId = scenario.ScenarioId;
            // Converts the scenario into its temp form by mutating the passed object and returning
            // the same reference, so the caller's object is the temp scenario afterwards. The
            // scenario, its phases, conditions, connections, condition child records, scenario
            // info, equipment objects and patient are all rekeyed, with old keys kept in Original*
            // fields where those exist. Condition and connection ids are mapped through
            // dictionaries built before any reference is rewritten, because connections point at
            // conditions by id.
            scenario.OriginalScenarioId = originalScenarioId;

            var newScenarioId = Guid.NewGuid();
            // Assign new ID to temp scenario, old Id becomes "Original"
            scenario.ScenarioId = newScenarioId;

            // Holds each condition's old PhaseId in the loop below; it is nullable because a
            // condition's PhaseId can be null.
            Guid? tempPhaseId = Guid.Empty;

            // assign new phase IDs and the "temp" scenarioId to each phase
            foreach (var phase in scenario.ScenarioPhases)
            {
                // Phases are rekeyed first, so conditions can later find their new phase through
                // OriginalPhaseId.
                phase.OriginalPhaseId = phase.PhaseId;
                phase.PhaseId = Guid.NewGuid();
                // Back-reference cut; the phase keeps its link to the scenario only through
                // ScenarioId.
                phase.Scenario = null;
                phase.ScenarioId = newScenarioId;
            }

            #region Temp Condition ID's 
            //  create a dictionary with origina to temp conditionId's
            Dictionary<Guid, Guid> tempConditionIds = new Dictionary<Guid, Guid>();
            // Add throws ArgumentException if two conditions share an id, so condition ids must be
            // unique within the scenario.
            foreach (var condition in scenario.PatientConditions)
            {
                tempConditionIds.Add(condition.PatientConditionId, Guid.NewGuid());
            }
            #endregion

            #region Temp Connection ID's

            Dictionary<Guid, Guid> tempConnectionIds = new Dictionary<Guid, Guid>();
            // Unlike conditions, repeated ConnectionIds are tolerated: each distinct original id
            // gets one new id, and every connection carrying it receives that same new id.
            foreach (var connection in scenario.PatientConditionConnections)
            {
                if (!tempConnectionIds.ContainsKey(connection.ConnectionId))
                {
                    tempConnectionIds.Add(connection.ConnectionId, Guid.NewGuid());
                }
            }

            // Remaps the scenario-level connection list. The ConnectionId lookup always succeeds
            // because the dictionary was built from this same list.
            foreach (var connection in scenario.PatientConditionConnections)
            {
                connection.ConnectionId = tempConnectionIds[connection.ConnectionId];
                // Throws KeyNotFoundException if a connection starts at a condition that is not in
                // scenario.PatientConditions.
                connection.StartingCondition = tempConditionIds[connection.StartingCondition];
                var targetId = Guid.Empty;
                // A null Nullable<Guid> prints as an empty string, so this test acts as a null
                // check and keeps the cast below from throwing.
                if (!string.IsNullOrEmpty(connection.TargetCondition.ToString()))
                {
                    targetId = (Guid)connection.TargetCondition;
                }

                // A target outside the scenario keeps its old id. A null target left targetId as
                // Guid.Empty, which is not a key unless some condition has the empty Guid as its
                // id.
                if (tempConditionIds.ContainsKey(targetId))
                {
                    connection.TargetCondition = tempConditionIds[targetId];
                }

                // Normalises both null and Guid.Empty to null, the form MarkLearnerAction treats
                // as an ending connection. For example, TargetCondition Guid.Empty leaves here as
                // null.
                if (connection.TargetCondition == null || connection.TargetCondition == Guid.Empty)
                {
                    connection.TargetCondition = null;
                }
            }
            #endregion


            foreach (var condition in scenario.PatientConditions)
            {

                #region IDs and Navigation changes
                // Old ids are saved before they are overwritten. OriginalPhaseId records the
                // condition's old phase key, which matches the phase's own OriginalPhaseId set
                // above.
                condition.OriginalConditionId = condition.PatientConditionId;
                condition.OriginalPhaseId = condition.PhaseId;
                // Uses the same dictionary as the connection remap, so starting and target ids set
                // above point at these new condition ids.
                condition.PatientConditionId = tempConditionIds[condition.PatientConditionId];
                condition.ScenarioId = newScenarioId;
                condition.Scenario = null;

                tempPhaseId = condition.PhaseId;
                // Finds the new phase through the old id recorded on it. A condition with no
                // PhaseId, or whose phase is not in ScenarioPhases, is left with no phase, and the
                // Phase.PatientConditions loops further down then throw for it.
                if (tempPhaseId.HasValue && scenario.ScenarioPhases != null && scenario.ScenarioPhases.Any(p => p.OriginalPhaseId == tempPhaseId))
                {
                    var newPhase = scenario.ScenarioPhases.Where(p => p.OriginalPhaseId == tempPhaseId).First();
                    condition.PhaseId = newPhase.PhaseId;
                    condition.Phase = newPhase;
                }
                else
                {
                    condition.PhaseId = null;
                    condition.Phase = null;
                }


                // The per-condition connection collection is remapped separately from the
                // scenario-level list. Each rewrite is guarded by ContainsKey, so an id that is
                // not an original key is left as it is, for instance one already rewritten above
                // when the same object sits in both collections.
                foreach (var connection in condition.PatientConditionConnections)
                {
                    // replace ids in list with temp as well
                    if (tempConnectionIds.ContainsKey(connection.ConnectionId))
                    {
                        connection.ConnectionId = tempConnectionIds[connection.ConnectionId];
                    }

                    // Cleared first and rebuilt below only when a matching connection type is
                    // supplied.
                    connection.ConnectionTypeNavigation = null;
                    // The learner action object is taken from the CurrentCondition already held by
                    // the shared control, not from this condition. When several mappings match,
                    // the last one wins; when none match or there is no CurrentCondition, the
                    // connection keeps its own.
                    if (connection.LearnerActionId != null)
                    {
                        // if it has one, take the learner action from the current condition's mappings
                        if (_scenarioControl.CurrentCondition != null)
                        {
                            foreach (var learnerActionMapping in _scenarioControl.CurrentCondition.LearnerActionsToConditionMappings
                                .Where(x => x.LearnerActionId == (Guid)connection.LearnerActionId))
                            {
                                connection.LearnerAction = learnerActionMapping.LearnerAction;
                            }
                        }
                    }


                    // Navigations to the starting condition and the scenario are cut, and the
                    // links remain only as ids.
                    connection.StartingConditionNavigation = null;
                    connection.Scenario = null;
                    connection.ScenarioId = newScenarioId;
                    if (tempConditionIds.ContainsKey(connection.StartingCondition))
                    {
                        connection.StartingCondition = tempConditionIds[connection.StartingCondition];
                    }

                    // Same target handling as the scenario-level loop: unknown targets keep their
                    // id, and null or empty targets end as null.
                    var targetId = Guid.Empty;
                    if (!string.IsNullOrEmpty(connection.TargetCondition.ToString()))
                    {
                        targetId = (Guid)connection.TargetCondition;
                    }

                    if (tempConditionIds.ContainsKey(targetId))
                    {
                        connection.TargetCondition = tempConditionIds[targetId];
                    }

                    if (connection.TargetCondition == null || connection.TargetCondition == Guid.Empty)
                    {
                        connection.TargetCondition = null;
                    }

                    // Only when connectionTypes is non-null and holds the id does the connection
                    // get a navigation. That navigation is a new object carrying just the id and
                    // name of the first match, not the supplied instance.
                    if (connectionTypes != null && connectionTypes.Any(daa => daa.ConnectionTypeId == connection.ConnectionType))
                    {
                        var connectionType = connectionTypes.First(dab => dab.ConnectionTypeId == connection.ConnectionType);
                        connection.ConnectionTypeNavigation = new ConnectionTypes
                        {
                            ConnectionTypeId = connectionType.ConnectionTypeId,
                            ConnectionType = connectionType.ConnectionType
                        };

                    }


                }

                // Mappings are replaced by new objects pointing at the new condition id, and only
                // LearnerActionId and LearnerAction carry over. A null or empty collection ends up
                // as an empty list.
                var remappedActionMappings = new List<LearnerActionsToConditionMappings>();
                if (condition.LearnerActionsToConditionMappings != null)
                {
                    if (condition.LearnerActionsToConditionMappings.Any())
                    {
                        remappedActionMappings = condition.LearnerActionsToConditionMappings.Cast<LearnerActionsToConditionMappings>().Select(mapping => new LearnerActionsToConditionMappings { LearnerActionId = mapping.LearnerActionId, PatientConditionId = condition.PatientConditionId, LearnerAction = mapping.LearnerAction }).ToList();
                    }
                }
                condition.LearnerActionsToConditionMappings = remappedActionMappings;

                // Parameters, waveforms and images are tested by their foreign key and then the
                // navigation is dereferenced, so a set id with an unloaded navigation throws. The
                // labs are tested by the navigation object itself. Each child gets a new key, and
                // the foreign key is set to match it.
                if (condition.VitalsParametersId != null)
                {
                    condition.VitalsParameters.VitalsParametersId = Guid.NewGuid();
                    condition.VitalsParametersId = condition.VitalsParameters.VitalsParametersId;
                }
                if (condition.VitalsWaveformsId != null)
                {
                    condition.VitalsWaveforms.VitalsWaveformsId = Guid.NewGuid();
                    condition.VitalsWaveformsId = condition.VitalsWaveforms.VitalsWaveformsId;
                }
                if (condition.VitalsLabsAbg != null)
                {
                    condition.VitalsLabsAbg.LabsAbgId = Guid.NewGuid();
                    condition.VitalsLabsAbgId = condition.VitalsLabsAbg.LabsAbgId;
                }
                if (condition.VitalsLabsBio != null)
                {
                    condition.VitalsLabsBio.LabsBioId = Guid.NewGuid();
                    condition.VitalsLabsBioId = condition.VitalsLabsBio.LabsBioId;
                }
                if (condition.VitalsLabsHema != null)
                {
                    condition.VitalsLabsHema.LabsHemaId = Guid.NewGuid();
                    condition.VitalsLabsHemaId = condition.VitalsLabsHema.LabsHemaId;
                }
                if (condition.VitalsImagesId != null)
                {
                    condition.VitalsImages.VitalsImagesId = Guid.NewGuid();
                    condition.VitalsImagesId = condition.VitalsImages.VitalsImagesId;
                }
                // The vent settings key is an integer and is reset to 0 rather than given a new
                // Guid.
                if (condition.VentSettings != null)
                {
                    condition.VentSettings.VentSettingsId = 0;
                }
                #endregion
            }

            // Requires ScenarioInfo, its nine mapping collections and all nine equipment objects
            // to be non-null.
            MakeTempScenarioInfo(scenario.ScenarioInfo);
            scenario.ScenarioInfoId = scenario.ScenarioInfo.ScenarioInfoId;

            scenario.ScenarioInfoId = scenario.ScenarioInfo.ScenarioInfoId;
            // Requires a non-null Patient; only its key changes.
            var patient = scenario.Patient;
            patient.PatientId = Guid.NewGuid();
            // With IsTemp true, a later Get uses this scenario directly instead of converting it
            // again.
            scenario.IsTemp = true;
            scenario.DateModified = DateTime.Now;
            scenario.PatientId = patient.PatientId;
            scenario.Patient = patient;

            // Snapshot of the condition objects taken before the event, used below to restore each
            // Phase.
            var currConditions = new List<PatientConditions>();
            currConditions.AddRange(scenario.PatientConditions);

            // Every condition's phase loses its condition list before the scenario is raised, so
            // the payload carries no phase-to-condition back-links. Each condition must have a
            // Phase here.
            foreach (var condition in scenario.PatientConditions)
            {
                condition.Phase.PatientConditions = null;
            }

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = scenario, CallType = "DbApiCall", MethodName = "CreateTempScenario" });
                        
            // After the event, each phase gets an empty condition list rather than its conditions
            // back. Conditions found by id in the snapshot take Phase from the snapshot object;
            // while the collection holds the same objects, this reassigns the same Phase.
            foreach(var patientConditions in scenario.PatientConditions)
            {
                if (patientConditions.Phase.PatientConditions == null)
                    patientConditions.Phase.PatientConditions = new List<PatientConditions>();
                if(currConditions.Any(i => i.PatientConditionId == patientConditions.PatientConditionId))
                {
                    patientConditions.Phase = currConditions.Where(i => i.PatientConditionId == patientConditions.PatientConditionId).First().Phase;
                }
            }
            // The shared control now points at the temp scenario, and TempScenarioId and
            // CurrentScenarioId both take the new id.
            _scenarioControl.CurrentScenario = scenario;
            _scenarioControl.TempScenarioId = scenario.ScenarioId;
            _scenarioControl.CurrentScenarioId = scenario.ScenarioId;
            return scenario;
        }

        /// <summary>
        /// Moves the scenario info and everything attached to it onto new keys. A new
        /// ScenarioInfoId is written into each entry of nine mapping collections, and their
        /// back-navigation is cut. Each of nine equipment objects gets a new Guid, set on both the
        /// info's foreign key and the object's own key. Mapping entries keep their other ids, and a
        /// null collection or equipment object throws NullReferenceException.
        /// </summary>
        private static void MakeTempScenarioInfo(ScenarioInformation info)
        {
            var newId = Guid.NewGuid();
            info.ScenarioInfoId = newId;

            foreach(var entity in info.CognitiveActivitiesToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.PsychomotorSkillsToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.ConfederateRoleToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.LearnerRolesToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.LearningGoalsToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.LearningObjectiveToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.NonMedicalPropToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.PrebriefChecklistToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }
            foreach (var entity in info.SettingEnvironmentToScenarioMapping)
            {
                entity.ScenarioInfoId = newId;
                entity.ScenarioInfo = null;
            }

            // The child's key here is NonInvasiveVentInfoId, and it must hold the same value as
            // the info's NonInvasiveEquipmentInfoId.
            info.NonInvasiveEquipmentInfoId = Guid.NewGuid();
            info.NonInvasiveEquipmentInfo.NonInvasiveVentInfoId = info.NonInvasiveEquipmentInfoId;

            info.MechanicalVentEquipmentInfoId = Guid.NewGuid();
            info.MechanicalVentEquipmentInfo.MechanicalVentEquipmentInfoId = info.MechanicalVentEquipmentInfoId;

            info.HighFlowDeviceEquipmentInfoId = Guid.NewGuid();
            info.HighFlowDeviceEquipmentInfo.HighFlowDeviceEquipmentInfoId = info.HighFlowDeviceEquipmentInfoId;

            info.OxygenDeliveryEquipmentInfoId = Guid.NewGuid();
            info.OxygenDeliveryEquipmentInfo.OxygenDeliveryEquipmentInfoId = info.OxygenDeliveryEquipmentInfoId;

            info.EtTubeEquipmentInfoId = Guid.NewGuid();
            info.EtTubeEquipmentInfo.EtTubeEquipmentInfoId = info.EtTubeEquipmentInfoId;

            info.TrachEquipmentInfoId = Guid.NewGuid();
            info.TrachEquipmentInfo.TrachEquipmentInfoId = info.TrachEquipmentInfoId;

            info.LmaEquipmentInfoId = Guid.NewGuid();
            info.LmaEquipmentInfo.LmaEquipmentInfoId = info.LmaEquipmentInfoId;

            // The child's key is BronchopulmonaryHygieneDeviceInfoId while the info's field is
            // BronchopulmonaryHygieneDeviceEquipmentId; both get the same new value.
            info.BronchopulmonaryHygieneDeviceEquipmentId = Guid.NewGuid();
            info.BronchopulmonaryHygieneDeviceEquipment.BronchopulmonaryHygieneDeviceInfoId = info.BronchopulmonaryHygieneDeviceEquipmentId;

            info.SuctionEquipmentInfoId = Guid.NewGuid();
            info.SuctionEquipmentInfo.SuctionEquipmentInfoId = info.SuctionEquipmentInfoId;
        }

        public Scenarios GetCurrentScenario()
        {
            return _scenarioControl.CurrentScenario;
        }

        public async Task RefreshScenario(Guid? justAddedCondition = null)
        {
            await _scenarioControl.RefreshScenario();
        }

        public async Task ActivateCondition(PatientConditions toActivate)
        {
            await _scenarioControl.ActivateCondition(toActivate);
        }

        /// <summary>
        /// Starts the scenario at its phase-1 initial condition after copying the caller's lung
        /// model parameters onto it. Nothing happens, not even the event, unless lungModels is
        /// non-null, contains the condition's LungModelId and that model has at least one
        /// parameter.
        /// </summary>
        public void ActivateConditionNow(List<LungModel> lungModels)
        {
            // Same lookup as in Get, and it throws unless exactly one such condition exists.
            var singleCondition = _scenarioControl.CurrentScenario.PatientConditions.Single(condition => condition.Phase.PhaseNumber == 1 && condition.IsInitial == true);

            if(lungModels != null)
                if (lungModels.Any(p => p.LungModelId == singleCondition.LungModelId))
                    if (lungModels.First(p => p.LungModelId == singleCondition.LungModelId).LungModelParameters.Any())
                    {
                        // The condition's own LungModel object must already exist. Only its
                        // parameter list is replaced, by a new list holding the supplied parameter
                        // objects.
                        var lungModel = lungModels.First(p => p.LungModelId == singleCondition.LungModelId);
                        if(lungModel.LungModelParameters != null)
                        singleCondition.LungModel.LungModelParameters = lungModel.LungModelParameters.ToList();


                        // .Result blocks the calling thread until
                        // ScenarioControl.ActivateConditionNow completes, and wraps any exception
                        // it throws in an AggregateException.
                        var initialCondition = _scenarioControl.ActivateConditionNow(singleCondition).Result;

                        // Raised as HubCall, with the activation result as Data and the condition
                        // itself as CurrentCondition.
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = initialCondition, CallType = "HubCall", MethodName = "SendActiveInfo", CurrentCondition = singleCondition });
                    }
        }

        public async Task ActivateConditionNow(PatientConditions toActivate)
        {
            await _scenarioControl.ActivateConditionNow(toActivate);
        }

        public void StorePatientCondition(PatientConditionDTO currCondition, PatientConditions condition)
        {
            _scenarioControl.StorePatientConditionTrigger(currCondition, condition);
        }

        /// <summary>
        /// Builds a new condition with freshly keyed child records and raises it as AddCondition.
        /// The condition is not added to CurrentScenario or to the phase here. The model and phase
        /// objects passed in are attached as navigations.
        /// </summary>
        public void AddCondition(Guid phaseId, Guid lungModelId, string name, int order, LungModel model, ScenarioPhases conditionPhase)
        {
            int color;
            // The first condition in a phase gets Color 1 and any other order gets 7; for example,
            // order 3 yields 7.
            if (order == 1)
            {
                color = 1;
            }
            else
            {
                color = 7;
            }

            // CurrentScenario must be set, though only its ScenarioId is used.
            var scenario = _scenarioControl.CurrentScenario;

            // VitalsImages gets no key here and VentSettingsId is 0, while the other child records
            // get new Guids. Both playlists start as serialized empty playlists.
            var patientCondition = new PatientConditions
            {
                PatientConditionId = Guid.NewGuid(),
                ScenarioId = scenario.ScenarioId,
                PhaseId = phaseId,
                OrderInPhase = order,
                LungModelId = lungModelId,
                Name = name,
                Description = "",
                StudentNotes = "",
                InstructorNotes = "",
                Color = color,
                TransitionTime = 0,
                IsInitial = false,
                IsSuccess = false,
                VitalsParameters = new VitalsParameters { VitalsParametersId = Guid.NewGuid(), PatientConditions = null },
                VitalsWaveforms = new VitalsWaveforms { VitalsWaveformsId = Guid.NewGuid(), PatientConditions = null, Ecg = 0, Bp = 0, SpO2 = 0, EtCo2 = 0 },
                VitalsLabsAbg = new VitalsLabsAbg { LabsAbgId = Guid.NewGuid(), PatientConditions = null },
                VitalsLabsBio = new VitalsLabsBio { LabsBioId = Guid.NewGuid(), PatientConditions = null },
                VitalsLabsHema = new VitalsLabsHema { LabsHemaId = Guid.NewGuid(), PatientConditions = null },
                VitalsImages = new VitalsImages { PatientConditions = null },
                VentSettings = new VentSettings { VentSettingsId = 0 },
                RespiScopePlaylist = new Playlist().SerializeToJson(),
                LocalSoundsPlaylist = new LocalPlaylist().SerializeToJson()
            };

            patientCondition.LungModel = model;
            patientCondition.Phase = conditionPhase;

            // Clears the condition list on the caller's phase object before raising, so the
            // payload has no phase-to-condition back-link. The list is not restored afterwards.
            patientCondition.Phase.PatientConditions = null;

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = patientCondition, CallType = "DbApiCall", MethodName = "AddCondition" });

        }

        /// <summary>
        /// Inserts conToCopy, mutated in place, as a new condition at the end of phaseID. The
        /// condition named by existingConditionID only lends its Scenario and LungModel
        /// navigations. If no condition has that id, currTempCon is null and the next use throws.
        /// </summary>
        public void Paste(Guid existingConditionID, Guid phaseID, PatientConditions conToCopy)
        {
            var currTempCon = _scenarioControl.CurrentScenario.PatientConditions.FirstOrDefault(p => p.PatientConditionId == existingConditionID);
            // Order counts the conditions already in the target phase; with two there, the pasted
            // one gets OrderInPhase 3.
            var order = _scenarioControl.CurrentScenario.PatientConditions.Where(con => con.PhaseId == phaseID).Count() + 1;

            conToCopy.PatientConditionId = Guid.NewGuid();
            conToCopy.ScenarioId = _scenarioControl.CurrentScenario.ScenarioId;
            conToCopy.Scenario = currTempCon.Scenario;
            conToCopy.LungModel = currTempCon.LungModel;
            conToCopy.PhaseId = phaseID;
            conToCopy.OrderInPhase = order;
            // The copy never becomes the initial condition and loses all outgoing connections.
            // Phase stays null until after the event.
            conToCopy.IsInitial = false;
            conToCopy.Phase = null;
            conToCopy.PatientConditionConnections.Clear();


            // Same child rekeying as CreateTemp, with one chained statement assigning the new key
            // to both the child and the foreign key.
            if (conToCopy.VitalsParametersId != null)
            {
                conToCopy.VitalsParametersId = conToCopy.VitalsParameters.VitalsParametersId = Guid.NewGuid();
            }

            if (conToCopy.VitalsWaveformsId != null)
            {
                conToCopy.VitalsWaveformsId = conToCopy.VitalsWaveforms.VitalsWaveformsId = Guid.NewGuid();
            }

            if (conToCopy.VitalsLabsAbg != null)
            {
                conToCopy.VitalsLabsAbgId = conToCopy.VitalsLabsAbg.LabsAbgId = Guid.NewGuid();
            }

            if (conToCopy.VitalsLabsBio != null)
            {
                conToCopy.VitalsLabsBioId = conToCopy.VitalsLabsBio.LabsBioId = Guid.NewGuid();
            }

            if (conToCopy.VitalsLabsHema != null)
            {
                conToCopy.VitalsLabsHemaId = conToCopy.VitalsLabsHema.LabsHemaId = Guid.NewGuid();
            }
            if (conToCopy.VitalsImagesId != null)
            {
                conToCopy.VitalsImagesId = conToCopy.VitalsImages.VitalsImagesId = Guid.NewGuid();
            }
            if (conToCopy.VentSettings != null)
            {
                conToCopy.VentSettings.VentSettingsId = 0;
            }

            // ToList snapshots the mappings before the collection is replaced. Each new mapping
            // gets a new LearnerActionId, and the LearnerAction it points to is the same instance
            // as before, with its id overwritten so mapping and action agree.
            var learnerActions = conToCopy.LearnerActionsToConditionMappings.ToList();
            var newLearnerActions = new List<LearnerActionsToConditionMappings>();
            foreach (var action in learnerActions)
            {
                var actionId = Guid.NewGuid();
                var newMapping = new LearnerActionsToConditionMappings
                {
                    LearnerAction = action.LearnerAction,
                    LearnerActionId = actionId,
                    PatientConditionId = conToCopy.PatientConditionId,
                    PatientCondition = null
                };
                newMapping.LearnerAction.LearnerActionId = actionId;

                newLearnerActions.Add(newMapping);
            }

            conToCopy.LearnerActionsToConditionMappings = newLearnerActions;

            // Raised with the same AddCondition tag that AddCondition uses.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = conToCopy, CallType = "DbApiCall", MethodName = "AddCondition" });

            // Phase is restored after the event from CurrentScenario's phases, and is null if
            // phaseID is not among them.
            conToCopy.Phase = _scenarioControl.CurrentScenario.ScenarioPhases.FirstOrDefault(p => p.PhaseId == conToCopy.PhaseId);

            // Unlike AddCondition, Paste adds the condition to the scenario locally.
            _scenarioControl.CurrentScenario.PatientConditions.Add(conToCopy);
            updateScenarioMetadata();
            RefreshScenario();

        }

        /// <summary>
        /// Acts only when deletionResult is true; otherwise nothing changes. Connections pointing
        /// at conditionId are removed from every condition and from the scenario-level list.
        /// toDelete is then removed from the scenario by the collection's own equality, so it
        /// should be the object held there.
        /// </summary>
        public void DeleteCondition(Guid conditionId, PatientConditions toDelete, bool deletionResult)
        {
            if (deletionResult)
            {

                foreach (var condition in _scenarioControl.CurrentScenario.PatientConditions)
                {
                    // ToList takes a copy, so the matches can be removed from the collection being
                    // filtered without breaking its enumeration.
                    var conditionConnectionsToRemove = condition.PatientConditionConnections
                        .Where(connection => connection.TargetCondition.HasValue && connection.TargetCondition.Value == conditionId).ToList();

                    foreach (var conditionConnection in conditionConnectionsToRemove)
                    {
                        // Navigation cut before the connection is removed from both collections.
                        conditionConnection.ConnectionTypeNavigation = null;
                        condition.PatientConditionConnections.Remove(conditionConnection);
                        _scenarioControl.CurrentScenario.PatientConditionConnections.Remove(conditionConnection);
                    }
                }

                _scenarioControl.CurrentScenario.PatientConditions.Remove(toDelete);
                updateScenarioMetadata();
                RefreshScenario();
            }
        }

        /// <summary>
        /// Moves a condition to the end of newPhase; for example, a newPhase holding 4 conditions
        /// gives OrderInPhase 5. Both phases must have non-null PatientConditions lists.
        /// </summary>
        public void MoveCondition(PatientConditions toMove, ScenarioPhases oldPhase, ScenarioPhases newPhase)
        {
            toMove.PhaseId = newPhase.PhaseId;
            // Phase is null only while the event is raised, so the payload carries the new PhaseId
            // without the phase object.
            toMove.Phase = null;
            toMove.OrderInPhase = newPhase.PatientConditions.Count() + 1;

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = toMove, CallType = "DbApiCall", MethodName = "MoveCondition" });

            toMove.Phase = newPhase;

            newPhase.PatientConditions.Add(toMove);
            oldPhase.PatientConditions.Remove(toMove);

            updateScenarioMetadata();
            RefreshScenario();
        }

        /// <summary>
        /// Appends a phase after the existing ones and numbers it by count; a scenario with 2
        /// phases gets PhaseNumber 3.
        /// </summary>
        public void AddPhase(string phaseName)
        {
            // The name arrives URL-encoded. UrlDecode turns %20 and + into spaces, so Phase+2
            // becomes Phase 2.
            phaseName = HttpUtility.UrlDecode(phaseName);
            var order = _scenarioControl.CurrentScenario.ScenarioPhases.Count() + 1;

            var phase = new ScenarioPhases
            {
                ScenarioId = _scenarioControl.CurrentScenario.ScenarioId,
                PhaseNumber = order,
                PhaseLabel = phaseName,
                OriginalPhaseId = null,
                Scenario = null,
                PhaseId = Guid.NewGuid(),
                PatientConditions = null
            };

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = phase, CallType = "DbApiCall", MethodName = "AddPhase" });

            // The list is created only after the event, so the payload has PatientConditions null.
            phase.PatientConditions = new List<PatientConditions>();

            _scenarioControl.CurrentScenario.ScenarioPhases.Add(phase);

            updateScenarioMetadata();
            RefreshScenario();
        }

        // UPDATE NEW CONDITION ONCE BACK FROM DATABASE
        public void UpdateScenatio(PatientConditions newCondition, LungModel model, Scenarios scenario)
        {
            // Assigning the lung model to its parameters
            foreach (var lungModelParam in newCondition.LungModel.LungModelParameters)
            {
                // Requires newCondition.LungModel, its parameter list and newCondition.Phase to be
                // non-null. After this loop, the phase object inside newCondition gets a list
                // holding just this condition. The scenario phase with the same PhaseId, if there
                // is one, has the condition added to its own list.
                lungModelParam.LungModel = model;
            }

            // adding patientCondition to phase
            newCondition.Phase.PatientConditions = new List<PatientConditions> { newCondition };

            // adding patientCondition to phase.
            if (scenario.ScenarioPhases.Any(p => p.PhaseId == newCondition.PhaseId))
            {
                // Matched by id, so this reaches the scenario's phase object even when
                // newCondition.Phase is a different instance.
                var phase = scenario.ScenarioPhases.Where(p => p.PhaseId == newCondition.PhaseId).First();
                phase.PatientConditions.Add(newCondition);
            }

            // Add PatientCondition to scenario, update scenario file
            scenario.PatientConditions.Add(newCondition);

            // No refresh is started here, only the metadata update.
            updateScenarioMetadata();

        }

        /// <summary>
        /// Marks CurrentScenario as modified and unsaved. It raises the same timestamp that it
        /// stores, so the two agree, and raises before the local fields change. CurrentScenario
        /// must be non-null.
        /// </summary>
        public void updateScenarioMetadata()
        {
            var updateTime = DateTime.Now;

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { UpdatedTime = updateTime, IsSaved = false, ScenarioId = _scenarioControl.CurrentScenario.ScenarioId, CallType = "DbApiCall", MethodName = "SaveScenarioMetaData" });

            _scenarioControl.CurrentScenario.DateModified = updateTime;
            _scenarioControl.CurrentScenario.Saved = false;
        }

        /// <summary>
        /// Fills defaults into each ScenarioInformation and raises one FillOutScenarioInfo_DB
        /// payload per info. A mapping collection is filled only when empty, with the IsDefault
        /// entries from the matching list. Its id list in the payload is set only when that fill
        /// happened and is null otherwise. Equipment objects are created where the foreign key is
        /// null.
        /// </summary>
        public void FillOutScenarioInfo(
            List<ScenarioInformation> infos, 
            List<SettingEnvironment> allSettingEnvironments,
            List<LearnerRoles> allLearnerRoles,
            List<ConfederateRoles> allConfederateRoles
            )
        {
            // Declared outside the loop, so once computed, the default lists are reused for later
            // infos.
            List<SettingEnvironment> defaultSettings = null;
            List<LearnerRoles> defaultLearnerRoles = null;
            List<ConfederateRoles> defaultConfedRoles = null;

            Dictionary<Guid, ScenarioInfoFillOut> scenarioInfoFillOuts = new Dictionary<Guid, ScenarioInfoFillOut>();
            int count = 0;
            bool settingsAdded = false;
            bool learnerRolesAdded = false;
            bool confedRolesAdded = false;

            foreach (var info in infos)
            {
                // The flags are reset for each info, so each payload reports only what this info
                // received.
                settingsAdded = false;
                learnerRolesAdded = false;
                confedRolesAdded = false;

                // Count() requires the collection to be non-null.
                if (info.SettingEnvironmentToScenarioMapping.Count() == 0)
                {
                    if(allSettingEnvironments != null)
                    {
                        // If no entry is IsDefault, the result is an empty but non-null list. The
                        // flag still becomes true, and the payload then carries an empty id list
                        // rather than null.
                        defaultSettings = allSettingEnvironments?.Where(x => x.IsDefault).ToList();
                    }
                    if (defaultSettings != null)
                    {
                        foreach (var item in defaultSettings)
                        {

                            info.SettingEnvironmentToScenarioMapping.Add(new SettingEnvironmentToScenarioMapping { SettingEnvironment = item, Checked = false });
                            
                        }
                        settingsAdded = true;
                    }
                }

                if (info.LearnerRolesToScenarioMapping.Count() == 0)
                {
                    if (allLearnerRoles != null)
                    {
                        defaultLearnerRoles = allLearnerRoles?.Where(x => x.IsDefault == true).ToList();
                    }
                    if (defaultLearnerRoles != null)
                    {
                        foreach (var item in defaultLearnerRoles)
                        {

                            info.LearnerRolesToScenarioMapping.Add(new LearnerRolesToScenarioMapping { LearnerRole = item, Value = null, Checked = false });
                        }
                        learnerRolesAdded = true;
                    }
                }
   
                if (info.ConfederateRoleToScenarioMapping.Count() == 0)
                {
                    if (allConfederateRoles != null)
                    {
                        defaultConfedRoles = allConfederateRoles?.Where(x => x.IsDefault).ToList();
                    }
                    if (defaultConfedRoles != null)
                    {
                        foreach (var item in defaultConfedRoles)
                        {
                            info.ConfederateRoleToScenarioMapping.Add(new ConfederateRoleToScenarioMapping { ConfederateRole = item, Value = null, Checked = false });
                        }
                        confedRolesAdded = true;
                    }
                }


                if (info.NonInvasiveEquipmentInfoId == null)
                {
                    info.NonInvasiveEquipmentInfo = new NonInvasiveEquipmentInfo();
                }
                if (info.MechanicalVentEquipmentInfoId == null)
                {
                    info.MechanicalVentEquipmentInfo = new MechanicalVentEquipmentInfo();
                }
                if (info.HighFlowDeviceEquipmentInfoId == null)
                {
                    info.HighFlowDeviceEquipmentInfo = new HighFlowDeviceEquipmentInfo();
                }
                if (info.OxygenDeliveryEquipmentInfoId == null)
                {
                    info.OxygenDeliveryEquipmentInfo = new OxygenDeliveryEquipmentInfo();
                }
                if (info.EtTubeEquipmentInfoId == null)
                {
                    info.EtTubeEquipmentInfo = new EtTubeEquipmentInfo();
                }
                if (info.TrachEquipmentInfoId == null)
                {
                    info.TrachEquipmentInfo = new TrachEquipmentInfo();
                }
                if (info.LmaEquipmentInfoId == null)
                {
                    info.LmaEquipmentInfo = new LmaEquipmentInfo();
                }
                // These flags and the free text below are reset on every info, whether or not it
                // already had values.
                info.BagValveMask = false;
                info.IntubationKit = false;
                info.PepDevice = false;
                if (info.BronchopulmonaryHygieneDeviceEquipmentId == null)
                {
                    info.BronchopulmonaryHygieneDeviceEquipment = new BronchopulmonaryHygieneDeviceEquipmentInfo();
                }
                if (info.SuctionEquipmentInfoId == null)
                {
                    info.SuctionEquipmentInfo = new SuctionEquipmentInfo();
                }
                info.CrashCart = false;
                info.OtherAdditionalEquipment = "";
                
                // Add throws on a duplicate key, but the dictionary is cleared after every raise,
                // so each payload holds exactly one entry.
                scenarioInfoFillOuts.Add(info.ScenarioInfoId, new ScenarioInfoFillOut
                {
                    ScenarioInfoId = info.ScenarioInfoId,
                    DefaultSettingEnvironmentsId = (settingsAdded && defaultSettings != null) ? defaultSettings.Select(c => c.SettingId).ToList() : null,
                    DefaultConfederateRolesId = (confedRolesAdded && defaultConfedRoles != null) ? defaultConfedRoles.Select(c => c.ConfederateRoleId).ToList() : null,
                    DefaultLearnerRolesId = (learnerRolesAdded && defaultLearnerRoles != null) ? defaultLearnerRoles.Select(c => c.LearnerRoleId).ToList() : null,
                    BagValveMask = false,
                    CrashCart = false,
                    IntubationKit = false,
                    PEPDevice = false,
                    OtherAdditionalEquipment = string.Empty
                });

                // The same dictionary instance is cleared right after the raise. Subscribers must
                // read it during the call, because a kept reference later sees it empty.
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = scenarioInfoFillOuts, CallType = "DbApiCall", MethodName = "FillOutScenarioInfo_DB" });

                scenarioInfoFillOuts.Clear();
            }
            if (scenarioInfoFillOuts != null)
                scenarioInfoFillOuts = null;
        }

        /// <summary>
        /// Creates, announces and activates a new temp scenario with one phase and one initial
        /// condition. The default setting, role, confederate and prebrief lists must be non-null.
        /// When scenarioName is null, the name takes the next free number after existing titles.
        /// </summary>
        public async Task NewScenario(List<Scenarios> allScenarios, string scenarioName, LungModel startingModel, 
            List<WorksheetFields> _worksheetFields,
            List<SettingEnvironment> defaultSettingEnvironments,
            List<LearnerRoles> defaultLearnerRoles,
            List<ConfederateRoles> defaultConfedRoles,
            List<PrebriefChecklist> defaultPrebrief)
        {
             // Every title must be non-null. Contains is case-sensitive and matches anywhere in
             // the title.
             var titles = allScenarios.Where(x => x.ScenarioTitle
                        .Contains("New Scenario")).Select(x => x.ScenarioTitle).ToList();

            int highestNum = 0;
            foreach (var title in titles)
            {
                // The text left after removing New Scenario must parse as an integer, and
                // Int32.TryParse accepts surrounding spaces. For example, New Scenario3 and New
                // Scenario 7 give 3 and 7, so the name becomes New Scenario8. A bare New Scenario
                // leaves an empty string, fails to parse and is not counted.
                bool success = Int32.TryParse(title.Replace("New Scenario", ""), out int currNum);
                if (success)
                {
                    if (currNum > highestNum)
                    {
                        highestNum = currNum;
                    }
                }
            }
            string name = "New Scenario" + (highestNum + 1).ToString();
            // Any non-null name replaces the generated one, including an empty string.
            if  (scenarioName != null)
            {
                name = scenarioName;
            }

            // Created as temp and unsaved, so Get would use it directly rather than converting it.
            var newScenario = new Scenarios
            {
                ScenarioId = Guid.NewGuid(),
                ScenarioTitle = name,
                LastAccess = DateTime.Now,
                DateModified = DateTime.Now,
                ScenarioInfo = new ScenarioInformation(),
                Patient = new Patients(),
                PatientConditions = new HashSet<PatientConditions>(),
                ScenarioPhases = new HashSet<ScenarioPhases>(),
                Saved = false,
                IsTemp = true,
                AltaLorCreated = false,
                ProductCode = null,
                FeatureCode = null,
                FeatureSet = null,
                OriginalScenarioId = null
            };


            // The patient gets only a key; its other fields keep their defaults.
            newScenario.Patient.PatientId = Guid.NewGuid();

            
            // Kept in a variable because the condition's PhaseId is only set from it after the
            // event.
            var phaseId = Guid.NewGuid();
            newScenario.ScenarioPhases.Add(new ScenarioPhases
                {
                    ScenarioId = newScenario.ScenarioId,
                    PhaseId = phaseId,
                    PhaseNumber = 1,
                    PhaseLabel = "Initial Phase"
                }
            );
            
            // First patient condition added below, the lung model gets assigned to it further down
            newScenario.PatientConditions.Add(new PatientConditions
                {
                    PatientConditionId = Guid.NewGuid(),
                    ScenarioId = newScenario.ScenarioId,
                    Phase = newScenario.ScenarioPhases.First(),
                    OrderInPhase = 1,
                    LungModelId = startingModel.LungModelId,
                    Name = "Initial Condition",
                    Description = "First Description",
                    StudentNotes = "",
                    InstructorNotes = "",
                    Color = 1,
                    TransitionTime = 0,
                    IsInitial = true,
                    IsSuccess = false,
                    VitalsParameters = new VitalsParameters(),
                    VitalsWaveforms = new VitalsWaveforms { VitalsWaveformsId = Guid.NewGuid(), Ecg = 0, Bp = 0, SpO2 = 0, EtCo2 = 0 },
                    VitalsLabsAbg = new VitalsLabsAbg(),
                    VitalsLabsHema = new VitalsLabsHema(),
                    VitalsLabsBio = new VitalsLabsBio(),
                    VitalsImages = new VitalsImages(),
                    VentSettings = new VentSettings(),
                    RespiScopePlaylist = new Playlist().SerializeToJson(),
                    LocalSoundsPlaylist = new LocalPlaylist().SerializeToJson()
                }
            );


            //Patient Conditions requires a LungModel, so it gets assigned to it later.

            newScenario.ScenarioInfo.ScenarioTitle = name;

            newScenario.ScenarioInfoId = newScenario.ScenarioInfo.ScenarioInfoId;

            // Gives the info a new key and creates its mappings and equipment objects from the
            // default lists.
            CreateScenarioInfoObjects(newScenario.ScenarioInfo, 
                defaultSettingEnvironments, 
                defaultLearnerRoles, 
                defaultConfedRoles, 
                defaultPrebrief);


            // Raised while the condition has a Phase but no PhaseId and no LungModel object; both
            // are set afterwards.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = newScenario, CallType = "DbApiCall", MethodName = "SaveNewScenario" });

            // Links the condition into its phase's list and sets its PhaseId, so the phase's
            // PatientConditions must be non-null by now. The scenario has a single phase, so the
            // id lookup finds that same phase object.
            foreach (var patientConditions in newScenario.PatientConditions)
            {
                patientConditions.Phase.PatientConditions.Add(patientConditions);
                patientConditions.PhaseId = phaseId;
                if (newScenario.ScenarioPhases.Any(p => p.PhaseId == patientConditions.PhaseId))
                {
                    var phase = newScenario.ScenarioPhases.Where(p => p.PhaseId == patientConditions.PhaseId).First();
                    phase.PatientConditions.Add(patientConditions);
                }

            }

            //Populates the first PatientCondition with a new LungModel template.
            newScenario.PatientConditions.First().LungModel = startingModel;

            // CurrentScenario becomes the new scenario before the refresh and activation.
            // TempScenarioId is not changed here.
            _scenarioControl.CurrentScenario = newScenario;
            _scenarioControl.CurrentScenarioId = newScenario.ScenarioId;
            _scenarioControl.Worksheet = _worksheetFields;
            await RefreshScenario();

            // Activates the first condition in enumeration order, which is the only condition the
            // scenario has.
            await _scenarioControl.ActivateCondition(newScenario.PatientConditions.ElementAt(0));
        }

        /// <summary>
        /// Builds the info's mapping entries from the default lists and creates all nine equipment
        /// objects with new keys. Each list must be non-null, or foreach throws
        /// NullReferenceException. The info's mapping collections must already exist, since items
        /// are added to them.
        /// </summary>
        private void CreateScenarioInfoObjects(
            ScenarioInformation info, 
            List<SettingEnvironment> defaultSettingEnvironments, 
            List<LearnerRoles> defaultLearnerRoles, 
            List<ConfederateRoles> defaultConfedRoles, 
            List<PrebriefChecklist> defaultPrebrief)
        {
            var newID = Guid.NewGuid();
            info.ScenarioInfoId = newID;

            foreach (var setting in defaultSettingEnvironments)
            {
                info.SettingEnvironmentToScenarioMapping.Add(new SettingEnvironmentToScenarioMapping
                {
                    SettingEnvironmentId = setting.SettingId,
                    SettingEnvironment = setting,
                    Checked = false,
                    ScenarioInfoId = newID,
                });
            }
            
            foreach (var role in defaultLearnerRoles)
            {
                info.LearnerRolesToScenarioMapping.Add(new LearnerRolesToScenarioMapping
                {
                    LearnerRoleId = role.LearnerRoleId,
                    LearnerRole = role,
                    Value = null,
                    Checked = false,
                    ScenarioInfoId = newID,
                });
            }

            foreach (var role in defaultConfedRoles)
            {
                info.ConfederateRoleToScenarioMapping.Add(new ConfederateRoleToScenarioMapping
                {
                    ConfederateRoleId = role.ConfederateRoleId,
                    ConfederateRole = role,
                    Value = null,
                    Checked = false,
                    ScenarioInfoId = newID,
                });
            }

            foreach (var checklist in defaultPrebrief)
            {
                info.PrebriefChecklistToScenarioMapping.Add(new PrebriefChecklistToScenarioMapping
                {
                    PrebriefInfoId = checklist.PrebriefInfoId,
                    PrebriefInfo = checklist,
                    ScenarioInfoId = newID,
                });
            }

            // Each equipment object's key is set equal to the info's new foreign key, and its
            // back-navigation is cut.
            info.NonInvasiveEquipmentInfo = new NonInvasiveEquipmentInfo();
            info.NonInvasiveEquipmentInfoId = Guid.NewGuid();
            info.NonInvasiveEquipmentInfo.NonInvasiveVentInfoId = info.NonInvasiveEquipmentInfoId;
            info.NonInvasiveEquipmentInfo.ScenarioInformation = null;

            info.MechanicalVentEquipmentInfo = new MechanicalVentEquipmentInfo();
            info.MechanicalVentEquipmentInfoId = Guid.NewGuid();
            info.MechanicalVentEquipmentInfo.MechanicalVentEquipmentInfoId = info.MechanicalVentEquipmentInfoId;
            info.MechanicalVentEquipmentInfo.ScenarioInformation = null;

            info.HighFlowDeviceEquipmentInfo = new HighFlowDeviceEquipmentInfo();
            info.HighFlowDeviceEquipmentInfoId = Guid.NewGuid();
            info.HighFlowDeviceEquipmentInfo.HighFlowDeviceEquipmentInfoId = info.HighFlowDeviceEquipmentInfoId;
            info.HighFlowDeviceEquipmentInfo.ScenarioInformation = null;

            info.OxygenDeliveryEquipmentInfo = new OxygenDeliveryEquipmentInfo();
            info.OxygenDeliveryEquipmentInfoId = Guid.NewGuid();
            info.OxygenDeliveryEquipmentInfo.OxygenDeliveryEquipmentInfoId = info.OxygenDeliveryEquipmentInfoId;
            info.OxygenDeliveryEquipmentInfo.ScenarioInformation = null;

            info.EtTubeEquipmentInfo = new EtTubeEquipmentInfo();
            info.EtTubeEquipmentInfoId = Guid.NewGuid();
            info.EtTubeEquipmentInfo.EtTubeEquipmentInfoId = info.EtTubeEquipmentInfoId;
            info.EtTubeEquipmentInfo.ScenarioInformation = null;

            info.TrachEquipmentInfo = new TrachEquipmentInfo();
            info.TrachEquipmentInfoId = Guid.NewGuid();
            info.TrachEquipmentInfo.TrachEquipmentInfoId = info.TrachEquipmentInfoId;
            info.TrachEquipmentInfo.ScenarioInformation = null;

            info.LmaEquipmentInfo = new LmaEquipmentInfo();
            info.LmaEquipmentInfoId = Guid.NewGuid();
            info.LmaEquipmentInfo.LmaEquipmentInfoId = info.LmaEquipmentInfoId;
            info.LmaEquipmentInfo.ScenarioInformation = null;

            info.BagValveMask = false;
            info.IntubationKit = false;
            info.PepDevice = false;

            info.BronchopulmonaryHygieneDeviceEquipment = new BronchopulmonaryHygieneDeviceEquipmentInfo();
            info.BronchopulmonaryHygieneDeviceEquipmentId = Guid.NewGuid();
            info.BronchopulmonaryHygieneDeviceEquipment.BronchopulmonaryHygieneDeviceInfoId = info.BronchopulmonaryHygieneDeviceEquipmentId;
            info.BronchopulmonaryHygieneDeviceEquipment.ScenarioInformation = null;

            info.SuctionEquipmentInfo = new SuctionEquipmentInfo();
            info.SuctionEquipmentInfoId = Guid.NewGuid();
            info.SuctionEquipmentInfo.SuctionEquipmentInfoId = info.SuctionEquipmentInfoId;
            info.SuctionEquipmentInfo.ScenarioInformation = null;

            info.CrashCart = false;
            info.OtherAdditionalEquipment = "";
        }

        public void EndScenario()
        {
            _scenarioControl.EndScenario();
        }

        /// <summary>
        /// Points the shared control at a scenario without any rekeying; the temp and current ids
        /// both become its ScenarioId.
        /// </summary>
        public void SetCurrentScenario(Scenarios scenario)
        {
            _scenarioControl.CurrentScenario = scenario;
            _scenarioControl.TempScenarioId = scenario.ScenarioId;
            _scenarioControl.CurrentScenarioId = scenario.ScenarioId;
        }

        /// <summary>
        /// Records a learner action as done or undone and, when done, follows the connection tied
        /// to it. Storing is skipped in ASL playback mode, but the checked list and transitions
        /// still run.
        /// </summary>
        public async Task MarkLearnerAction(Guid learnerActionId, bool completed)
        {
            if (ASLControl.Mode != ASLControl.AslRunMode.Playback)
            {
                _scenarioControl.OnStoreLearnerAction(learnerActionId, completed);
            }

            if (completed)
            {
                // List.Add keeps duplicates, so marking the same action twice stores it twice, and
                // the Remove below takes out only one occurrence.
                _scenarioControl.CheckedLearnerActions.Add(learnerActionId);
                RefreshScenario();

                var currentScenario = GetCurrentScenario();
                // SingleOrDefault throws InvalidOperationException if two connections carry this
                // learner action. With none, marking has no further effect.
                var actionConnection = currentScenario.PatientConditionConnections
                    .SingleOrDefault(x => x.LearnerActionId == learnerActionId);

                if (actionConnection != null)
                {
                    // A connection with no target ends the scenario.
                    if (actionConnection.TargetCondition == null)
                    {
                        EndScenario();
                    }
                    else
                    {
                        var targetConditionId = (Guid)actionConnection.TargetCondition;
                        // FirstOrDefault gives null when the target id is not in the scenario, and
                        // that null is passed on to activation.
                        var targetCondition = currentScenario.PatientConditions
                            .FirstOrDefault(x => x.PatientConditionId == targetConditionId);
                        // ImmediateTransition chooses ActivateConditionNow over ActivateCondition.
                        if (actionConnection.ImmediateTransition)
                        {
                            await _scenarioControl.ActivateConditionNow(targetCondition);
                        }
                        else
                        {
                            await _scenarioControl.ActivateCondition(targetCondition);
                        }
                    }
                }
            }
            else if (_scenarioControl.CheckedLearnerActions.Contains(learnerActionId))
            {
                // Unmarking changes anything only if the id was checked.
                _scenarioControl.CheckedLearnerActions.Remove(learnerActionId);
                RefreshScenario();
            }
        }

        public async Task StopConditionTimer()
        {
            await _scenarioControl.StopConditionTimer();
        }

        public void OnDiscardDebrief()
        {
            _scenarioControl.OnDiscardDebrief();
        }
    }
}

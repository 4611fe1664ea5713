/*
 * Edits the worksheet of the scenario held by a ScenarioControl. It has getters for the current
 * scenario, its information, the patient and role or setting mappings. It also has paired setters
 * for each equipment section and add or remove calls for the scenario's mapping collections. All
 * changes are made in place on the control's objects. Only updateScenarioMetadata raises
 * OnDataReceived and marks the scenario modified and unsaved. None of the other setters or mapping
 * calls touch DateModified or Saved, so a caller that needs those updated must call it as well.
 */
using System;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using AltaLor.SDK.Scenario;
using static AltaLor.SDK.Models.Scenarios;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);
        /// <summary>
        /// Instance event, unlike the static one on SettingsHandler, so subscribers must attach to
        /// this particular handler.
        /// </summary>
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
            // Goes through CurrentScenario.ScenarioInfo, while the equipment and role methods
            // below use the control's CurrentScenarioInformation property.
            return _scenarioControl.CurrentScenario.ScenarioInfo;
        }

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
        /// SingleOrDefault returns null when no mapping's SettingEnvironment1 equals DbField and
        /// throws InvalidOperationException when more than one does.
        /// </summary>
        public SettingEnvironmentToScenarioMapping GetSettingEnvironmentToScenarioMapping(string DbField)
        {
            var learnerRole = _scenarioControl.CurrentScenarioInformation.SettingEnvironmentToScenarioMapping.SingleOrDefault(x => x.SettingEnvironment.SettingEnvironment1 == DbField);
            return learnerRole;
        }

        /// <summary>
        /// Takes one timestamp and uses it in both the event payload and the scenario, so the two
        /// always carry the same time.
        /// </summary>
        public void updateScenarioMetadata()
        {
            DateTime currentTime = DateTime.Now;
            SDKDataReceivedEventArgs sdkDataReceivedEventArgs = new SDKDataReceivedEventArgs()
            {
                UpdatedTime = currentTime,
                IsSaved = false,
                ScenarioId = _scenarioControl.CurrentScenario.ScenarioId,
                CallType = "DbApiCall",
                MethodName = "UpdateScenarioMetaData"
            };
                // The event fires before DateModified and Saved are written, so a handler that
                // reads CurrentScenario during the event still sees the old values.
                OnDataReceived?.Invoke(sdkDataReceivedEventArgs);
            _scenarioControl.CurrentScenario.DateModified = currentTime;
            _scenarioControl.CurrentScenario.Saved = false;
        }

        // NonInvasiveEquipmentInfo related
        public bool SetNonInvasiveEquipmentInfoChecked(bool isChecked)
        {
            // Returns false when the section is checked, which leaves the detail fields as they
            // are. Unchecking clears BrandAndModel, MaskSize and MaskType to empty strings, resets
            // AttachedPrior to false and returns true, so the caller knows the details were wiped.
            // Checking again later does not restore the cleared values.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskSize = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskType = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.AttachedPrior = false;
            return true;
        }
        /// <summary>
        /// No check against Checked: a value written while the section is unchecked is still
        /// stored.
        /// </summary>
        public void SetNonInvasiveEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.BrandAndModel = value;
        }
        public void SetNonInvasiveEquipmentInfoMaskType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskType = value;
        }
        public void SetNonInvasiveEquipmentInfoMaskSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskSize = value;
        }
        public void SetNonInvasiveEquipmentInfoAttachedPrior(string value)
        {
            // Convert.ToBoolean accepts "true" or "false" in any letter case with surrounding
            // spaces, maps null to false and throws FormatException for anything else, such as
            // "yes" or "1".
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.AttachedPrior = isChecked;
        }

        // MechanicalVentEquipmentInfo related
        public bool SetMechanicalVentEquipmentInfoChecked(bool isChecked)
        {
            // Same check and clear pattern as the non-invasive section, but unchecking clears only
            // BrandAndModel and AttachedPrior.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetMechanicalVentEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.BrandAndModel = value;
        }
        public void SetMechanicalVentEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.AttachedPrior = isChecked;
        }

        // HighFlowDeviceEquipmentInfo related
        public bool SetHighFlowDeviceEquipmentInfoChecked(bool isChecked)
        {
            // Same pattern again: unchecking clears BrandAndModel and AttachedPrior, and the
            // return value is true only for that path.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetHighFlowDeviceEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.BrandAndModel = value;
        }
        public void SetHighFlowDeviceEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.AttachedPrior = isChecked;
        }


        // OxygenDeliveryEquipmentInfo related
        public bool SetOxygenDeliveryEquipmentInfoChecked(bool isChecked)
        {
            // This section has no brand field, so unchecking clears MaskType and AttachedPrior.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.MaskType = "";
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetOxygenDeliveryEquipmentInfoMaskType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.MaskType = value;
        }
        public void SetOxygenDeliveryEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.AttachedPrior = isChecked;
        }


        // EtTubeEquipmentInfo related
        public bool SetEtTubeEquipmentInfoChecked(bool isChecked)
        {
            // The endotracheal tube section keeps a Size, which unchecking clears together with
            // AttachedPrior. The trach and LMA sections below follow the same shape.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetEtTubeEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Size = value;
        }
        public void SetEtTubeEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.AttachedPrior = isChecked;
        }


        // TrachEquipmentInfo related
        public bool SetTrachEquipmentInfoChecked(bool isChecked)
        {
            // Unchecking clears Size and AttachedPrior and returns true; checking leaves them and
            // returns false.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetTrachEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Size = value;
        }
        public void SetTrachEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.AttachedPrior = isChecked;
        }


        // LmaEquipmentInfo related
        public bool SetLmaEquipmentInfoChecked(bool isChecked)
        {
            // Unchecking clears Size and AttachedPrior and returns true; checking leaves them and
            // returns false.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetLmaEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Size = value;
        }
        public void SetLmaEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.AttachedPrior = isChecked;
        }


        // BronchopulmonaryHygieneDeviceEquipment related
        public bool SetBronchopulmonaryHygieneDeviceEquipmentChecked(bool isChecked)
        {
            // Sections with a Type field clear Type rather than Size or BrandAndModel when
            // unchecked; the suction section below works the same way.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Checked = false;
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Type = "";
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.AttachedPrior = false;
            return true;
        }
        public void SetBronchopulmonaryHygieneDeviceEquipmentType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Type = value;
        }
        public void SetBronchopulmonaryHygieneDeviceEquipmentAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.AttachedPrior = isChecked;
        }

        // SuctionEquipmentInfo related

        public bool SetSuctionEquipmentInfoChecked(bool isChecked)
        {
            // Unchecking clears Type and AttachedPrior and returns true; checking returns false
            // and changes nothing else.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Type = "";
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetSuctionEquipmentInfoType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Type = value;
        }
        public void SetSuctionEquipmentInfoAttachedPrior(string value)
        {
            // Same string parsing as the other AttachedPrior setters, so an unrecognised string
            // throws before the field changes.
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.AttachedPrior = isChecked;
        }

        public LearnerRolesToScenarioMapping GetLearnerRolesToScenarioMapping(string role)
        {
            // Matches on LearnerRole.Role. The result is null when no mapping has that role, and
            // the call throws when two or more have it.
            var learnerRole = _scenarioControl.CurrentScenarioInformation.LearnerRolesToScenarioMapping.SingleOrDefault(x => x.LearnerRole.Role == role);
            return learnerRole;
        }

        public ConfederateRoleToScenarioMapping GetConfederateRoleToScenarioMapping(string role)
        {
            // Same lookup rule as the learner roles, matched on ConfederateRole.Role.
            var learnerRole = _scenarioControl.CurrentScenarioInformation.ConfederateRoleToScenarioMapping.SingleOrDefault(x => x.ConfederateRole.Role == role);
            return learnerRole;
        }

        public Guid GetScenarioInfoId()
        {
            // This is the id of the scenario information object, which is separate from the
            // scenario's own id returned by GetScenarioId.
            return _scenarioControl.CurrentScenario.ScenarioInfo.ScenarioInfoId;
        }

        public void AddPsychomotorSkillsToScenarioMapping(Models.PsychomotorSkillsToScenarioMapping mapping)
        {
            // The mapping is added to the collection exactly as given; whether a duplicate is kept
            // or refused depends on the collection type.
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

        public void AddLearningGoalsToScenarioMapping(Models.LearningGoalsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningGoalsToScenarioMapping.Add(mapping);
        }

        public void AddLearningObjectiveToScenarioMapping(Models.LearningObjectiveToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningObjectiveToScenarioMapping.Add(mapping);
        }

        public void AddNonMedicalPropToScenarioMapping(Models.NonMedicalPropToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.NonMedicalPropToScenarioMapping.Add(mapping);
        }

        /// <summary>
        /// Returns the id of the scenario itself; GetScenarioInfoId returns the id of its
        /// information object.
        /// </summary>
        public Guid GetScenarioId()
        {
            return _scenarioControl.CurrentScenario.ScenarioId;
        }

        public void RemovePsychomotorSkillsToScenarioMapping(Models.PsychomotorSkillsToScenarioMapping mapping)
        {
            // Whether the given mapping matches a stored one depends on how the collection and
            // mapping type define equality; a mapping that matches nothing leaves the collection
            // unchanged.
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

        public void RemoveLearningGoalsToScenarioMapping(Models.LearningGoalsToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningGoalsToScenarioMapping.Remove(mapping);
        }

        public void RemoveLearningObjectiveToScenarioMapping(Models.LearningObjectiveToScenarioMapping mapping)
        {
            _scenarioControl.CurrentScenario.ScenarioInfo.LearningObjectiveToScenarioMapping.Remove(mapping);
        }

        public void RemoveNonMedicalPropToScenarioMapping(Models.NonMedicalPropToScenarioMapping mapping)
        {
            // As with the other removals, nothing is raised and the scenario is not marked
            // unsaved.
            _scenarioControl.CurrentScenario.ScenarioInfo.NonMedicalPropToScenarioMapping.Remove(mapping);
        }
    }
}

/*
 * Describes one scenario record: its ids and flags, optional links to a patient and to a
 * ScenarioInformation object, and twelve collections of joined rows such as tags, phases,
 * equipment and medication mappings. The constructor fills each collection with an empty HashSet,
 * so code can add to any of them right after creating an instance.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class Scenarios
    {
        /// <summary>
        /// Because every collection starts empty rather than null, callers can Add or iterate
        /// without a null check. The setters are public, though, so assigning null replaces a set
        /// and removes that guarantee. The sets use the element type's equality, which is reference
        /// equality unless that type overrides it.
        /// </summary>
        public Scenarios()
        {
            DebriefingQuestionToScenarioMapping = new HashSet<DebriefingQuestionToScenarioMapping>();
            DiagnosticsToScenarioMapping = new HashSet<DiagnosticsToScenarioMapping>();
            DocumentationToScenarioMapping = new HashSet<DocumentationToScenarioMapping>();
            EquipmentToScenarioMapping = new HashSet<EquipmentToScenarioMapping>();
            MedicationToScenarioMapping = new HashSet<MedicationToScenarioMapping>();
            PatientConditionConnections = new HashSet<PatientConditionConnections>();
            PatientConditions = new HashSet<PatientConditions>();
            PropsToScenarioMapping = new HashSet<PropsToScenarioMapping>();
            ScenarioPhases = new HashSet<ScenarioPhases>();
            ScenarioProgressionToScenarioMapping = new HashSet<ScenarioProgressionToScenarioMapping>();
            ScenarioTags = new HashSet<ScenarioTags>();
            SimulatorTaskToScenarioMapping = new HashSet<SimulatorTaskToScenarioMapping>();
        }

        public Guid ScenarioId { get; set; }
        public string ScenarioTitle { get; set; }
        public Guid ScenarioInfoId { get; set; }
        /// <summary>
        /// PatientId is nullable, so a scenario may have no patient; setting this id does not
        /// update the Patient object, and setting the object does not update the id.
        /// </summary>
        public Guid? PatientId { get; set; }
        /// <summary>
        /// LastAccess is not nullable, so a new instance holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime LastAccess { get; set; }
        /// <summary>
        /// Saved has three states: true, false, or null when it has never been set.
        /// </summary>
        public bool? Saved { get; set; }
        public DateTime? DateModified { get; set; }
        public bool IsTemp { get; set; }
        public bool AltaLorCreated { get; set; }
        public string FeatureSet { get; set; }
        public string FeatureCode { get; set; }
        public string ProductCode { get; set; }
        public Guid? OriginalScenarioId { get; set; }

        public virtual Patients Patient { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
        public virtual ICollection<DebriefingQuestionToScenarioMapping> DebriefingQuestionToScenarioMapping { get; set; }
        public virtual ICollection<DiagnosticsToScenarioMapping> DiagnosticsToScenarioMapping { get; set; }
        public virtual ICollection<DocumentationToScenarioMapping> DocumentationToScenarioMapping { get; set; }
        public virtual ICollection<EquipmentToScenarioMapping> EquipmentToScenarioMapping { get; set; }
        public virtual ICollection<MedicationToScenarioMapping> MedicationToScenarioMapping { get; set; }
        public virtual ICollection<PatientConditionConnections> PatientConditionConnections { get; set; }
        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
        public virtual ICollection<PropsToScenarioMapping> PropsToScenarioMapping { get; set; }
        public virtual ICollection<ScenarioPhases> ScenarioPhases { get; set; }
        public virtual ICollection<ScenarioProgressionToScenarioMapping> ScenarioProgressionToScenarioMapping { get; set; }
        public virtual ICollection<ScenarioTags> ScenarioTags { get; set; }
        public virtual ICollection<SimulatorTaskToScenarioMapping> SimulatorTaskToScenarioMapping { get; set; }
    }
}

/*
 * Carries a scenario's descriptive header (title, overview, author, timing, locations and
 * disciplines) together with its equipment setup and join-row lists for roles, goals, objectives,
 * skills, props, prebrief checklists, cognitive activities and setting environments. Equipment
 * comes in two forms. Nine device kinds are separate records reached through non-nullable Guid
 * ids, each paired with a reference property. Bag valve mask, intubation kit, PEP device and crash
 * cart are plain booleans. Every collection starts as an empty HashSet, so callers can add join
 * rows without a null check.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class ScenarioInformation
{
    public Guid ScenarioInfoId { get; set; }

    public string? ScenarioOverview { get; set; }

    public string? Author { get; set; }

    public string? AuthorEmail { get; set; }

    /// <summary>
    /// Nullable, so a record may carry no creation date.
    /// </summary>
    public DateTime? CreationDate { get; set; }

    public int? DisciplineId { get; set; }

    public string? LearningLevel { get; set; }

    public string? SimLocation { get; set; }

    /// <summary>
    /// ExpectedRunTime and ExpectedDebriefTime are free text rather than durations, so no unit is
    /// enforced.
    /// </summary>
    public string? ExpectedRunTime { get; set; }

    public string? DebriefingLocation { get; set; }

    public string? ExpectedDebriefTime { get; set; }

    public string? BuiltWith { get; set; }

    /// <summary>
    /// LearnerDisciplines is free text kept next to the int DisciplineId; nothing here keeps the
    /// two in agreement.
    /// </summary>
    public string? LearnerDisciplines { get; set; }

    public string? ScenarioTitle { get; set; }

    /// <summary>
    /// Each equipment id is a non-nullable Guid, so it always holds a value, Guid.Empty until
    /// assigned, rather than null.
    /// </summary>
    public Guid NonInvasiveEquipmentInfoId { get; set; }

    public Guid MechanicalVentEquipmentInfoId { get; set; }

    public Guid HighFlowDeviceEquipmentInfoId { get; set; }

    public Guid OxygenDeliveryEquipmentInfoId { get; set; }

    public Guid EtTubeEquipmentInfoId { get; set; }

    public Guid TrachEquipmentInfoId { get; set; }

    public Guid LmaEquipmentInfoId { get; set; }

    public bool BagValveMask { get; set; }

    public bool IntubationKit { get; set; }

    public bool PepDevice { get; set; }

    /// <summary>
    /// Unlike the other ids, this one lacks the Info suffix, and its reference property is named
    /// BronchopulmonaryHygieneDeviceEquipment.
    /// </summary>
    public Guid BronchopulmonaryHygieneDeviceEquipmentId { get; set; }

    public Guid SuctionEquipmentInfoId { get; set; }

    public bool CrashCart { get; set; }

    public string? OtherAdditionalEquipment { get; set; }

    /// <summary>
    /// References are initialised with null! to silence nullable warnings; they hold null until
    /// assigned or loaded, so touching a member early throws.
    /// </summary>
    public virtual BronchopulmonaryHygieneDeviceEquipmentInfo BronchopulmonaryHygieneDeviceEquipment { get; set; } = null!;

    public virtual EtTubeEquipmentInfo EtTubeEquipmentInfo { get; set; } = null!;

    public virtual HighFlowDeviceEquipmentInfo HighFlowDeviceEquipmentInfo { get; set; } = null!;

    public virtual LmaEquipmentInfo LmaEquipmentInfo { get; set; } = null!;

    public virtual MechanicalVentEquipmentInfo MechanicalVentEquipmentInfo { get; set; } = null!;

    public virtual NonInvasiveEquipmentInfo NonInvasiveEquipmentInfo { get; set; } = null!;

    public virtual OxygenDeliveryEquipmentInfo OxygenDeliveryEquipmentInfo { get; set; } = null!;

    public virtual SuctionEquipmentInfo SuctionEquipmentInfo { get; set; } = null!;

    public virtual TrachEquipmentInfo TrachEquipmentInfo { get; set; } = null!;

    public virtual ICollection<CognitiveActivitiesToScenarioMapping> CognitiveActivitiesToScenarioMapping { get; set; } = new HashSet<CognitiveActivitiesToScenarioMapping>();

    public virtual ICollection<ConfederateRoleToScenarioMapping> ConfederateRoleToScenarioMapping { get; set; } = new HashSet<ConfederateRoleToScenarioMapping>();

    public virtual ICollection<LearnerRolesToScenarioMapping> LearnerRolesToScenarioMapping { get; set; } = new HashSet<LearnerRolesToScenarioMapping>();

    public virtual ICollection<LearningGoalsToScenarioMapping> LearningGoalsToScenarioMapping { get; set; } = new HashSet<LearningGoalsToScenarioMapping>();

    public virtual ICollection<LearningObjectiveToScenarioMapping> LearningObjectiveToScenarioMapping { get; set; } = new HashSet<LearningObjectiveToScenarioMapping>();

    public virtual ICollection<NonMedicalPropToScenarioMapping> NonMedicalPropToScenarioMapping { get; set; } = new HashSet<NonMedicalPropToScenarioMapping>();

    public virtual ICollection<PrebriefChecklistToScenarioMapping> PrebriefChecklistToScenarioMapping { get; set; } = new HashSet<PrebriefChecklistToScenarioMapping>();

    public virtual ICollection<PsychomotorSkillsToScenarioMapping> PsychomotorSkillsToScenarioMapping { get; set; } = new HashSet<PsychomotorSkillsToScenarioMapping>();

    /// <summary>
    /// Scenarios that point at this information record, so one header can be shared by several
    /// scenarios.
    /// </summary>
    public virtual ICollection<Scenarios> Scenarios { get; set; } = new HashSet<Scenarios>();

    public virtual ICollection<SettingEnvironmentToScenarioMapping> SettingEnvironmentToScenarioMapping { get; set; } = new HashSet<SettingEnvironmentToScenarioMapping>();
}

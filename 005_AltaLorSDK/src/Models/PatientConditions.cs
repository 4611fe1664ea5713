/*
 * Central record for one patient state in a scenario. It ties the state to a scenario, an optional
 * phase, a lung model, optional vent settings and six vitals sets, and lists the learner action
 * mappings and connections that refer to it. Required links use Guid ids paired with references
 * set to null!, which hold null until they are assigned or loaded. PhaseId and VentSettingsId are
 * nullable, so Phase and VentSettings may legitimately stay null.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class PatientConditions
{
    public Guid PatientConditionId { get; set; }

    public Guid ScenarioId { get; set; }

    public Guid? PhaseId { get; set; }

    public Guid LungModelId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? InstructorNotes { get; set; }

    public string? StudentNotes { get; set; }

    public int Color { get; set; }

    public int TransitionTime { get; set; }

    /// <summary>
    /// Position of this condition inside its phase, separate from the phase's own PhaseNumber.
    /// </summary>
    public int OrderInPhase { get; set; }

    /// <summary>
    /// IsInitial and IsSuccess are nullable, so readers must handle null apart from false.
    /// </summary>
    public bool? IsInitial { get; set; }

    public bool? IsSuccess { get; set; }

    /// <summary>
    /// OriginalConditionId and OriginalPhaseId are optional Guids naming another condition and
    /// phase; no reference properties back them here.
    /// </summary>
    public Guid? OriginalConditionId { get; set; }

    public Guid? OriginalPhaseId { get; set; }

    public int? VentSettingsId { get; set; }

    public Guid VitalsParametersId { get; set; }

    public Guid VitalsWaveformsId { get; set; }

    public Guid VitalsLabsHemaId { get; set; }

    public Guid VitalsLabsAbgId { get; set; }

    public Guid VitalsLabsBioId { get; set; }

    public Guid VitalsImagesId { get; set; }

    /// <summary>
    /// Both playlists are plain nullable strings, with no structure enforced here.
    /// </summary>
    public string? RespiScopePlaylist { get; set; }

    public string? LocalSoundsPlaylist { get; set; }

    public virtual LungModel LungModel { get; set; } = null!;

    public virtual ScenarioPhases? Phase { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;

    public virtual VentSettings? VentSettings { get; set; }

    public virtual VitalsImages VitalsImages { get; set; } = null!;

    public virtual VitalsLabsAbg VitalsLabsAbg { get; set; } = null!;

    public virtual VitalsLabsBio VitalsLabsBio { get; set; } = null!;

    public virtual VitalsLabsHema VitalsLabsHema { get; set; } = null!;

    public virtual VitalsParameters VitalsParameters { get; set; } = null!;

    public virtual VitalsWaveforms VitalsWaveforms { get; set; } = null!;

    public virtual ICollection<LearnerActionsToConditionMappings> LearnerActionsToConditionMappings { get; set; } = new HashSet<LearnerActionsToConditionMappings>();

    public virtual ICollection<PatientConditionConnections> PatientConditionConnections { get; set; } = new HashSet<PatientConditionConnections>();
}

/*
 * Numbered, optionally labelled phase of one scenario that holds the patient conditions placed in
 * it; OriginalPhaseId is an optional Guid naming another phase.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class ScenarioPhases
{
    public Guid PhaseId { get; set; }

    public Guid ScenarioId { get; set; }

    public int PhaseNumber { get; set; }

    public string? PhaseLabel { get; set; }

    public Guid? OriginalPhaseId { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;

    public virtual ICollection<PatientConditions> PatientConditions { get; set; } = new HashSet<PatientConditions>();
}

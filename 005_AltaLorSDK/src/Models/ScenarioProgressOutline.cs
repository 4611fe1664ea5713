/*
 * One row of a scenario progress outline, keyed by int: approximate timing, manikin actions,
 * ventilator settings, expected interventions, cues and a note, all optional text. It also holds
 * the join rows that attach it to scenarios.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class ScenarioProgressOutline
{
    public int ProgressId { get; set; }

    public string? TimingApprox { get; set; }

    public string? ManikinActions { get; set; }

    public string? VentilatorInteractionsSettings { get; set; }

    public string? ExpectedInterventions { get; set; }

    public string? MayUseFollowingCues { get; set; }

    public string? Note { get; set; }

    public virtual ICollection<ScenarioProgressionToScenarioMapping> ScenarioProgressionToScenarioMapping { get; set; } = new HashSet<ScenarioProgressionToScenarioMapping>();
}

/*
 * Psychomotor skill keyed by Guid, with required skill text, an optional note, and the scenario
 * join rows that use it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class PsychomotorSkills
{
    public Guid SkillId { get; set; }

    public string Skill { get; set; } = null!;

    public string? Note { get; set; }

    public virtual ICollection<PsychomotorSkillsToScenarioMapping> PsychomotorSkillsToScenarioMapping { get; set; } = new HashSet<PsychomotorSkillsToScenarioMapping>();
}

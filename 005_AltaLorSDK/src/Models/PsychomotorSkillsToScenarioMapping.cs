/*
 * Join row pairing a psychomotor skill with a scenario information record by Guid, with a
 * reference to each.
 */
using System;

namespace AltaLor.SDK.Models;

public class PsychomotorSkillsToScenarioMapping
{
    public Guid SkillId { get; set; }

    public Guid ScenarioInfoId { get; set; }

    public virtual ScenarioInformation ScenarioInfo { get; set; } = null!;

    public virtual PsychomotorSkills Skill { get; set; } = null!;
}

/*
 * Join row pairing a prebrief checklist item with a scenario information record, both by Guid,
 * with a reference to each.
 */
using System;

namespace AltaLor.SDK.Models;

public class PrebriefChecklistToScenarioMapping
{
    public Guid PrebriefInfoId { get; set; }

    public Guid ScenarioInfoId { get; set; }

    public virtual PrebriefChecklist PrebriefInfo { get; set; } = null!;

    public virtual ScenarioInformation ScenarioInfo { get; set; } = null!;
}

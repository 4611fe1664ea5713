/*
 * Join row pairing a prerequisite checklist item, by PrereqInfoId, with a scenario information
 * record, referencing both.
 */
using System;

namespace AltaLor.SDK.Models;

public class PrereqChecklistToScenarioMapping
{
    public Guid PrereqInfoId { get; set; }

    public Guid ScenarioInfoId { get; set; }

    public virtual PrereqChecklist PrereqInfo { get; set; } = null!;

    public virtual ScenarioInformation ScenarioInfo { get; set; } = null!;
}

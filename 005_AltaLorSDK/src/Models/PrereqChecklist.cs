/*
 * Prerequisite checklist item keyed by a Guid named PrebriefInfoId, with required text and an
 * optional default flag, note and order.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class PrereqChecklist
{
    public Guid PrebriefInfoId { get; set; }

    public string Checklist { get; set; } = null!;

    public string? Note { get; set; }

    public bool? IsDefault { get; set; }

    public int? DefaultOrder { get; set; }

    public virtual ICollection<PrereqChecklistToScenarioMapping> PrereqChecklistToScenarioMapping { get; set; } = new HashSet<PrereqChecklistToScenarioMapping>();
}

/*
 * Prebrief checklist item keyed by Guid. Its Checklist text is required, while IsDefault and
 * DefaultOrder are optional, so an item may have no default order.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class PrebriefChecklist
{
    public Guid PrebriefInfoId { get; set; }

    public string Checklist { get; set; } = null!;

    public string? Note { get; set; }

    public bool? IsDefault { get; set; }

    public int? DefaultOrder { get; set; }

    public virtual ICollection<PrebriefChecklistToScenarioMapping> PrebriefChecklistToScenarioMapping { get; set; } = new HashSet<PrebriefChecklistToScenarioMapping>();
}

/*
 * Named non-medical prop keyed by Guid; Name is non-nullable yet holds null until set, and the
 * join collection starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class NonMedicalProps
{
    public Guid NonMedicalPropId { get; set; }

    public string Name { get; set; } = null!;

    public virtual ICollection<NonMedicalPropToScenarioMapping> NonMedicalPropToScenarioMapping { get; set; } = new HashSet<NonMedicalPropToScenarioMapping>();
}

/*
 * Join row tying one non-medical prop to one scenario information record, both by Guid, with a
 * reference to each.
 */
using System;

namespace AltaLor.SDK.Models;

public class NonMedicalPropToScenarioMapping
{
    public Guid NonMedicalPropId { get; set; }

    public Guid ScenarioInfoId { get; set; }

    public virtual NonMedicalProps NonMedicalProp { get; set; } = null!;

    public virtual ScenarioInformation ScenarioInfo { get; set; } = null!;
}

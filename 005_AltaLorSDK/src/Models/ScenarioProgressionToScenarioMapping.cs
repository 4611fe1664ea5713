/*
 * Same pairing as the int-keyed variant but with a Guid scenario id; ScenarioProgressOutline's
 * collection holds rows of this type.
 */
using System;

namespace AltaLor.SDK.Models;

public class ScenarioProgressionToScenarioMapping
{
    public int ScenarioProgressionId { get; set; }

    public Guid ScenarioId { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;

    public virtual ScenarioProgressOutline ScenarioProgression { get; set; } = null!;
}

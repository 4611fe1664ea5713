/*
 * Pairs an int prop id with a Guid scenario id, referencing only the scenario.
 */
using System;

namespace AltaLor.SDK.Models;

public class PropsToScenarioMapping
{
    public int PropId { get; set; }

    public Guid ScenarioId { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;
}

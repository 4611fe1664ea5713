/*
 * Pairs a prop with a scenario using both an int ScenarioId and a Guid ScenarioId2.
 */
using System;

namespace AltaLor.SDK.Models;

public class PropsToScenarioId
{
    public int PropId { get; set; }

    public int ScenarioId { get; set; }

    public Guid ScenarioId2 { get; set; }

    public virtual Props Prop { get; set; } = null!;
}

/*
 * Join row pairing an int role id with a Guid scenario id, with references to both.
 */
using System;

namespace AltaLor.SDK.Models;

public class RoleToScenarioMapping
{
    public int RoleId { get; set; }

    public Guid ScenarioId { get; set; }

    public virtual Roles Role { get; set; } = null!;

    public virtual Scenarios Scenario { get; set; } = null!;
}

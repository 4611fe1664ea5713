/*
 * Describes a transition out of a starting patient condition, classified by an int connection
 * type, optionally tied to a learner action and a scenario.
 */
using System;

namespace AltaLor.SDK.Models;

public class PatientConditionConnections
{
    public Guid ConnectionId { get; set; }

    public Guid StartingCondition { get; set; }

    /// <summary>
    /// Nullable, so a connection may have no target; only the starting side has a reference
    /// property here.
    /// </summary>
    public Guid? TargetCondition { get; set; }

    public int ConnectionType { get; set; }

    public string? Description { get; set; }

    public bool ImmediateTransition { get; set; }

    /// <summary>
    /// Nullable int, so a connection can exist with no timer length at all.
    /// </summary>
    public int? TimerLength { get; set; }

    public Guid? LearnerActionId { get; set; }

    public Guid? ScenarioId { get; set; }

    /// <summary>
    /// Non-nullable flag, so every connection is either default or not, never unset.
    /// </summary>
    public bool IsDefault { get; set; }

    public virtual ConnectionTypes ConnectionTypeNavigation { get; set; } = null!;

    public virtual LearnerActions? LearnerAction { get; set; }

    public virtual Scenarios? Scenario { get; set; }

    public virtual PatientConditions StartingConditionNavigation { get; set; } = null!;
}

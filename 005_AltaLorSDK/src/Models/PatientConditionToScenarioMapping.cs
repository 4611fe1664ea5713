/*
 * Join row mapping a patient condition to a scenario by int ids, with a reference to each.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionToScenarioMapping
{
    public int PatientConditionId { get; set; }

    public int ScenarioId { get; set; }

    public virtual PatientConditions PatientCondition { get; set; } = null!;

    public virtual Scenarios Scenario { get; set; } = null!;
}

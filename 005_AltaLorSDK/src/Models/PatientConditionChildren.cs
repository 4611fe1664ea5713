/*
 * Links a patient condition to a parent condition within one scenario, all by int ids, with two
 * separate PatientConditions references, one for each role.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionChildren
{
    public int PatientConditionId { get; set; }

    public int ParentConditionId { get; set; }

    public int ScenarioId { get; set; }

    public virtual PatientConditions ParentCondition { get; set; } = null!;

    public virtual PatientConditions PatientCondition { get; set; } = null!;

    public virtual Scenarios Scenario { get; set; } = null!;
}

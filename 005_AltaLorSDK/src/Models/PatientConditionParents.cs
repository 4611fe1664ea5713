/*
 * Parent link between two conditions within one scenario, by int ids; the two PatientConditions
 * references hold the two ends.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionParents
{
    public int PatientConditionId { get; set; }

    public int ParentConditionId { get; set; }

    public int ScenarioId { get; set; }

    public virtual PatientConditions PatientConditions { get; set; } = null!;

    public virtual PatientConditions PatientConditionsNavigation { get; set; } = null!;
}

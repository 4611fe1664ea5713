/*
 * Start and end patient condition ids for one scenario, all ints, plus a reference to that
 * scenario.
 */
namespace AltaLor.SDK.Models;

public class PatientConditionConnectors
{
    public int StartPatientConditionId { get; set; }

    public int EndPatientConditionId { get; set; }

    public int ScenarioId { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;
}

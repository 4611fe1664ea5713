/*
 * Pairs an int progression id with an int scenario id, referencing both the scenario and the
 * outline row.
 */
namespace AltaLor.SDK.Models;

public class ScenarioProgressionToScenarioId
{
    public int ScenarioProgressionId { get; set; }

    public int ScenarioId { get; set; }

    public virtual Scenarios Scenario { get; set; } = null!;

    public virtual ScenarioProgressOutline ScenarioProgression { get; set; } = null!;
}

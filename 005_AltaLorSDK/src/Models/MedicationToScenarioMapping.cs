/*
 * Join row pairing one medication, by int id, with one scenario, by Guid id, and holding a
 * reference to each end.
 */
using System;

namespace AltaLor.SDK.Models;

public class MedicationToScenarioMapping
{
    public int MedicationId { get; set; }

    public Guid ScenarioId { get; set; }

    public virtual MedicationsAndFluids Medication { get; set; } = null!;

    public virtual Scenarios Scenario { get; set; } = null!;
}

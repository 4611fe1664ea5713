/*
 * Lookup entry for a medication or fluid, keyed by int, with a note; its collection lists the
 * scenario join rows that use it and starts empty rather than null.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class MedicationsAndFluids
{
    public int MedicationFluidId { get; set; }

    public string? MedicationFluid { get; set; }

    public string? Note { get; set; }
    public virtual ICollection<MedicationToScenarioMapping> MedicationToScenarioMapping { get; set; } = new HashSet<MedicationToScenarioMapping>();
}

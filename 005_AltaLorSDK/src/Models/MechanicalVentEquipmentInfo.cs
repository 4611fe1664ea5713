/*
 * Holds one mechanical ventilator setup (brand and model plus attached and checked flags), keyed
 * by a Guid and shared by any number of scenario information records.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class MechanicalVentEquipmentInfo
{
    public Guid MechanicalVentEquipmentInfoId { get; set; }

    public string? BrandAndModel { get; set; }

    /// <summary>
    /// Nullable, so a missing answer stays distinct from false.
    /// </summary>
    public bool? AttachedPrior { get; set; }

    public bool Checked { get; set; }

    public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; } = new HashSet<ScenarioInformation>();
}

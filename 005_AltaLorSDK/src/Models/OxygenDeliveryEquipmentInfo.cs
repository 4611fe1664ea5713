/*
 * Oxygen delivery equipment entry described only by mask type plus attached and checked flags,
 * shared by scenario information records through its Guid.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class OxygenDeliveryEquipmentInfo
{
    public Guid OxygenDeliveryEquipmentInfoId { get; set; }

    public string? MaskType { get; set; }

    public bool? AttachedPrior { get; set; }

    public bool Checked { get; set; }

    public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; } = new HashSet<ScenarioInformation>();
}

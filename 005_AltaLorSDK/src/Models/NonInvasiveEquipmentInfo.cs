/*
 * Records a non-invasive ventilation setup: device brand and model, mask type and mask size, plus
 * attached and checked flags. Scenario information records point at it by Guid, and the back
 * collection starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models;

public class NonInvasiveEquipmentInfo
{
    public Guid NonInvasiveVentInfoId { get; set; }

    public string? BrandAndModel { get; set; }

    public bool? AttachedPrior { get; set; }

    public string? MaskType { get; set; }

    public bool Checked { get; set; }

    public string? MaskSize { get; set; }

    public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; } = new HashSet<ScenarioInformation>();
}

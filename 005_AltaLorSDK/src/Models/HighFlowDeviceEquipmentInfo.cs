/*
 * Holds a high-flow device's brand and model, a nullable AttachedPrior flag and a Checked flag. It
 * also holds the scenario information records that reference this entry, in a set that starts
 * empty on construction.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class HighFlowDeviceEquipmentInfo
    {
        public HighFlowDeviceEquipmentInfo()
        {
            ScenarioInformation = new HashSet<ScenarioInformation>();
        }

        public Guid HighFlowDeviceEquipmentInfoId { get; set; }
        public string BrandAndModel { get; set; }
        public bool? AttachedPrior { get; set; }
        public bool Checked { get; set; }

        public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; }
    }
}

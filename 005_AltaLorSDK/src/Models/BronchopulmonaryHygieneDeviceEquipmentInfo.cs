/*
 * Entity for one hygiene device entry: an id, a type, a nullable prior-attachment flag, a checked
 * flag, and related scenario records.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace AltaLor.SDK.Models
{
    public class BronchopulmonaryHygieneDeviceEquipmentInfo
    {
        public BronchopulmonaryHygieneDeviceEquipmentInfo()
        {
            // An empty set, not null, so scenario links can be added directly.
            ScenarioInformation = new HashSet<ScenarioInformation>();
        }

        public Guid BronchopulmonaryHygieneDeviceInfoId { get; set; }
        public string Type { get; set; }
        public bool? AttachedPrior { get; set; }
        public bool Checked { get; set; }

        public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; }
    }
}

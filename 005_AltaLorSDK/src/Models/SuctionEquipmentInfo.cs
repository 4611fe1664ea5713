/*
 * Describes one suction equipment entry with type text, a checked flag and a nullable
 * attached-prior flag, and lists the ScenarioInformation objects that use it in a set that starts
 * empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class SuctionEquipmentInfo
    {
        public SuctionEquipmentInfo()
        {
            ScenarioInformation = new HashSet<ScenarioInformation>();
        }

        public Guid SuctionEquipmentInfoId { get; set; }
        public string Type { get; set; }
        public bool? AttachedPrior { get; set; }
        public bool Checked { get; set; }

        public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; }
    }
}

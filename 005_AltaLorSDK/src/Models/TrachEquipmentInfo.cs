/*
 * Describes one trach equipment entry by size text, a checked flag and a nullable attached-prior
 * flag, and keeps the ScenarioInformation objects that use it in a set that starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class TrachEquipmentInfo
    {
        public TrachEquipmentInfo()
        {
            ScenarioInformation = new HashSet<ScenarioInformation>();
        }

        public Guid TrachEquipmentInfoId { get; set; }
        public string Size { get; set; }
        public bool? AttachedPrior { get; set; }
        public bool Checked { get; set; }

        public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; }
    }
}

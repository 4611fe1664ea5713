/*
 * Holds an EtTube entry's size, a nullable AttachedPrior flag and a Checked flag. It also holds
 * the scenario information records that reference this entry, in a set that starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class EtTubeEquipmentInfo
    {
        public EtTubeEquipmentInfo()
        {
            ScenarioInformation = new HashSet<ScenarioInformation>();
        }

        public Guid EtTubeEquipmentInfoId { get; set; }
        public string Size { get; set; }
        public bool? AttachedPrior { get; set; }
        public bool Checked { get; set; }

        public virtual ICollection<ScenarioInformation> ScenarioInformation { get; set; }
    }
}

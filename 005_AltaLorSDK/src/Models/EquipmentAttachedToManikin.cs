/*
 * An item of equipment attached to the manikin, with a note and an integer id. It lists the
 * scenario mappings that include it, in a set that starts empty so additions need no null check.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class EquipmentAttachedToManikin
    {
        public EquipmentAttachedToManikin()
        {
            EquipmentAttachedToManikinToScenarioMapping = new HashSet<EquipmentAttachedToManikinToScenarioMapping>();
        }

        public int EquipmentId { get; set; }
        public string Equipment { get; set; }
        public string Note { get; set; }

        public virtual ICollection<EquipmentAttachedToManikinToScenarioMapping> EquipmentAttachedToManikinToScenarioMapping { get; set; }
    }
}

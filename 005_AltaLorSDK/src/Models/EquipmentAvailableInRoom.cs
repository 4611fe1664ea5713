/*
 * An item of equipment available in the room, with a note and an integer id. It holds the scenario
 * mappings that include it, in a set that starts empty on construction.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class EquipmentAvailableInRoom
    {
        public EquipmentAvailableInRoom()
        {
            EquipmentAvailableInRoomToScenarioMapping = new HashSet<EquipmentAvailableInRoomToScenarioMapping>();
        }

        public int EquipmentId { get; set; }
        public string Equipment { get; set; }
        public string Note { get; set; }

        public virtual ICollection<EquipmentAvailableInRoomToScenarioMapping> EquipmentAvailableInRoomToScenarioMapping { get; set; }
    }
}

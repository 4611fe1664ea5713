/*
 * Links room-available equipment to a scenario by integer ids, and carries both referenced
 * objects.
 */
namespace AltaLor.SDK.Models
{
    public class EquipmentAvailableInRoomToScenarioMapping
    {
        public int EquipmentId { get; set; }
        public int ScenarioId { get; set; }

        public virtual EquipmentAvailableInRoom Equipment { get; set; }
        public virtual Scenarios Scenario { get; set; }
    }
}

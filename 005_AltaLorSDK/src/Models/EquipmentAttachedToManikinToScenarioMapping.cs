/*
 * Links manikin-attached equipment to a scenario by integer ids, with a free-text Value for that
 * pairing.
 */
namespace AltaLor.SDK.Models
{
    public class EquipmentAttachedToManikinToScenarioMapping
    {
        public int EquipmentId { get; set; }
        public int ScenarioId { get; set; }
        public string Value { get; set; }

        public virtual EquipmentAttachedToManikin Equipment { get; set; }
        public virtual Scenarios Scenario { get; set; }
    }
}

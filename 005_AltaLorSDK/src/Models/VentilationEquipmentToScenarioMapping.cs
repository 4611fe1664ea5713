/*
 * Pairs an equipment id with an integer scenario info id and a string value, and exposes the
 * linked equipment object.
 */
namespace AltaLor.SDK.Models
{
    public partial class VentilationEquipmentToScenarioMapping
    {
        public int EquipmentId { get; set; }
        public int ScenarioInfoId { get; set; }
        public string Value { get; set; }

        public virtual VentilationEquipment Equipment { get; set; }
    }
}

/*
 * Holds one model name with integer model and brand ids and a reference to the brand object.
 */
namespace AltaLor.SDK.Models
{
    public partial class VentilationEquipmentModels
    {
        public int ModelId { get; set; }
        public int BrandId { get; set; }
        public string Model { get; set; }

        public virtual VentilationEquipmentBrands Brand { get; set; }
    }
}

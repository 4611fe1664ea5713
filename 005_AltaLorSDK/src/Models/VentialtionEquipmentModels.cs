/*
 * Holds one model name with its integer id and brand id, plus the related brand object.
 */
namespace AltaLor.SDK.Models
{
    public partial class VentialtionEquipmentModels
    {
        public int ModelId { get; set; }
        public int BrandId { get; set; }
        public string Model { get; set; }

        public virtual VentilationEquipmentBrands Brand { get; set; }
    }
}

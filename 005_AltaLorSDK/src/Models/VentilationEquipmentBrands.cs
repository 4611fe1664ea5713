/*
 * Describes one equipment brand by integer id, name and an optional type id, and keeps two sets,
 * both empty at construction: the equipment of this brand and its models.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VentilationEquipmentBrands
    {
        public VentilationEquipmentBrands()
        {
            VentilationEquipment = new HashSet<VentilationEquipment>();
            VentilationEquipmentModels = new HashSet<VentilationEquipmentModels>();
        }

        public int EquipmentBrandId { get; set; }
        public string Brand { get; set; }
        public int? EquipmentTypeId { get; set; }

        public virtual ICollection<VentilationEquipment> VentilationEquipment { get; set; }
        public virtual ICollection<VentilationEquipmentModels> VentilationEquipmentModels { get; set; }
    }
}

/*
 * Names one equipment type by integer id and lists the equipment of that type, in a set that
 * starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VentilationEquipmentTypes
    {
        public VentilationEquipmentTypes()
        {
            VentilationEquipment = new HashSet<VentilationEquipment>();
        }

        public int EquipmentTypeId { get; set; }
        public string EquipmentType { get; set; }

        public virtual ICollection<VentilationEquipment> VentilationEquipment { get; set; }
    }
}

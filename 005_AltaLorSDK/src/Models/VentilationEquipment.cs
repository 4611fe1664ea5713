/*
 * Describes one ventilation equipment entry with a note, a size, and optional brand, model and
 * type ids, and keeps its scenario mapping rows in a set that starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VentilationEquipment
    {
        public VentilationEquipment()
        {
            VentilationEquipmentToScenarioMapping = new HashSet<VentilationEquipmentToScenarioMapping>();
        }

        public int EquipmentId { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Brand, model and type ids are nullable, so equipment may lack any of them; these ids and
        /// the Brand and EquipmentType objects are set independently.
        /// </summary>
        public int? BrandId { get; set; }
        public int? ModelId { get; set; }
        public bool? AttachedToManikin { get; set; }
        public string Size { get; set; }
        public int? EquipmentTypeId { get; set; }

        public virtual VentilationEquipmentBrands Brand { get; set; }
        public virtual VentilationEquipmentTypes EquipmentType { get; set; } 
        public virtual ICollection<VentilationEquipmentToScenarioMapping> VentilationEquipmentToScenarioMapping { get; set; }
    }
}

/*
 * An equipment item and its note, keyed by an integer id, with its scenario mappings in a set that
 * starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class Equipment
    {
        public Equipment()
        {
            EquipmentToScenarioMapping = new HashSet<EquipmentToScenarioMapping>();
        }

        public int EquipmentId { get; set; }
        /// <summary>
        /// Named Equipment1 because C# does not allow a member to share the name of its enclosing
        /// type.
        /// </summary>
        public string Equipment1 { get; set; }
        public string Note { get; set; }

        public virtual ICollection<EquipmentToScenarioMapping> EquipmentToScenarioMapping { get; set; }
    }
}

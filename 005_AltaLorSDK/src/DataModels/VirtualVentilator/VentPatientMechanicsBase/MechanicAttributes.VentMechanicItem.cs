// MechanicAttributes.cs's copy of VentMechanicItem, kept out of the build: VentMechanicItem.cs holds the one built.
using Pulse.CDM;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase
{
    public class VentMechanicItem
    {
        public string id { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Null for values with no unit, such as FiO2 or breath state.
        /// </summary>
        public Unit? unit { get; set; }
        public VentMechanicItem(string id = "", string value = "") 
        {
            this.id = id;
            this.value = value;
        }
    }
}

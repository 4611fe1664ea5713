/*
 * Names one VentMode by integer id and lists the patient conditions that use it, in a set that
 * starts empty.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VentSettings
    {
        public VentSettings()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public int VentSettingsId { get; set; }
        public string VentMode { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

/*
 * Stores one set of lab results, eleven nullable doubles from Hb to Inr, each with a unit string,
 * and lists the patient conditions that use this set.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsLabsHema
    {
        public VitalsLabsHema()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid LabsHemaId { get; set; }
        /// <summary>
        /// A null result means unset, not zero, so code reading these must handle null before doing
        /// arithmetic; the unit strings below are set separately.
        /// </summary>
        public double? Hb { get; set; }
        public double? Wcc { get; set; }
        public double? Plt { get; set; }
        public double? Mcv { get; set; }
        public double? Hct { get; set; }
        public double? Esr { get; set; }
        public double? DDimer { get; set; }
        public double? Pt { get; set; }
        public double? Aptt { get; set; }
        public double? Fibrinogen { get; set; }
        public double? Inr { get; set; }
        public string HbUnit { get; set; }
        public string WccUnit { get; set; }
        public string PltUnit { get; set; }
        public string McvUnit { get; set; }
        public string HctUnit { get; set; }
        public string EsrUnit { get; set; }
        public string DDimerUnit { get; set; }
        public string PtUnit { get; set; }
        public string ApttUnit { get; set; }
        public string FibrinogenUnit { get; set; }
        public string InrUnit { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

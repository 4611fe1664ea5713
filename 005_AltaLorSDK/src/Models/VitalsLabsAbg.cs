/*
 * Stores one set of lab results, each a nullable double paired with a unit string, and lists the
 * patient conditions that use this set.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsLabsAbg
    {
        public VitalsLabsAbg()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid LabsAbgId { get; set; }
        /// <summary>
        /// A null value means no result is set. The unit strings are separate properties, so a
        /// value and its unit can be set or cleared independently.
        /// </summary>
        public double? PH { get; set; }
        public double? PCo2 { get; set; }
        public double? PO2 { get; set; }
        public double? BaseExcess { get; set; }
        public double? Hco3 { get; set; }
        public double? SaO2 { get; set; }
        public double? FiO2 { get; set; }
        public double? Lactate { get; set; }
        public string PHUnit { get; set; }
        public string PCo2Unit { get; set; }
        public string PO2Unit { get; set; }
        public string BaseExcessUnit { get; set; }
        public string Hco3Unit { get; set; }
        public string SaO2Unit { get; set; }
        public string FiO2Unit { get; set; }
        public string LactateUnit { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

/*
 * Stores one set of lab results, Na, K, Urea and the others below, as nullable doubles with one
 * unit string per result, and lists the patient conditions that use it.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class VitalsLabsBio
    {
        public VitalsLabsBio()
        {
            PatientConditions = new HashSet<PatientConditions>();
        }

        public Guid LabsBioId { get; set; }
        /// <summary>
        /// Each result is nullable, so any of them can be left unset. Its unit lives in the string
        /// property of the same name with Unit appended, and nothing here checks one against the
        /// other.
        /// </summary>
        public double? Na { get; set; }
        public double? K { get; set; }
        public double? Urea { get; set; }
        public double? Creatinine { get; set; }
        public double? Mg { get; set; }
        public double? AdjustedCa { get; set; }
        public double? Crp { get; set; }
        public double? Bicarb { get; set; }
        public double? Troponin { get; set; }
        public string NaUnit { get; set; }
        public string KUnit { get; set; }
        public string UreaUnit { get; set; }
        public string CreatinineUnit { get; set; }
        public string MgUnit { get; set; }
        public string AdjustedCaUnit { get; set; }
        public string CrpUnit { get; set; }
        public string BicarbUnit { get; set; }
        public string TroponinUnit { get; set; }

        public virtual ICollection<PatientConditions> PatientConditions { get; set; }
    }
}

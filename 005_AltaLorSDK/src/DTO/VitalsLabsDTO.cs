/*
 * Groups a patient condition's laboratory results into three panels (blood gases, biochemistry,
 * haematology), each exposing one VitalLab per test that carries the panel tag "abg", "bio" or
 * "hema", a display name, a nullable value, a lowercase key and a unit string. Each panel has two
 * constructors: the parameterless one sets every value to null and uses the class's default unit
 * strings, while the record-based one copies value and unit from the source record with no
 * fallback to those defaults. VitalsLabsDTO builds all three panels together, either empty or from
 * one PatientConditions.
 */
#nullable disable
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class VitalsLabsDTO
    {
        public VitalsBloodGasesDTO ABGs { get; set; }
        public VitalsBioDTO Biochemistry { get; set; }
        public VitalsHemaDTO Hematology { get; set; }

        public VitalsLabsDTO()
        {
            this.ABGs = new VitalsBloodGasesDTO();
            this.Biochemistry = new VitalsBioDTO();
            this.Hematology = new VitalsHemaDTO();
        }

        /// <summary>
        /// The condition's VitalsLabsAbg, VitalsLabsBio and VitalsLabsHema must be non-null, since
        /// each panel constructor reads their properties without a check.
        /// </summary>
        public VitalsLabsDTO(PatientConditions condition)
        {
            this.ABGs = new VitalsBloodGasesDTO(condition.VitalsLabsAbg);
            this.Biochemistry = new VitalsBioDTO(condition.VitalsLabsBio);
            this.Hematology = new VitalsHemaDTO(condition.VitalsLabsHema);
        }
    }

    /// <summary>
    /// Eight blood gas tests.
    /// </summary>
    public class VitalsBloodGasesDTO
    {
        public VitalLab pH { get; set; }
        public VitalLab pCO2 { get; set; }
        public VitalLab pO2 { get; set; }
        public VitalLab BaseExcess { get; set; }
        public VitalLab HCO3 { get; set; }
        public VitalLab SaO2 { get; set; }
        public VitalLab FiO2 { get; set; }
        public VitalLab Lactate { get; set; }

        /// <summary>
        /// Only the parameterless constructor reads these defaults; pH has no unit, so it stays
        /// null. The strings include their surrounding parentheses.
        /// </summary>
        private string defaultPHUnit = null;
        private string defaultpCO2Unit = "(kpa)";
        private string defaultpO2Unit = "(kPa)";
        private string defaultBaseExcessUnit = "(mEq/L)";
        private string defaultHCO3Unit = "(mEq/L)";
        private string defaultSaO2Unit = "(%)";
        private string defaultFiO2Unit = "(%)";
        private string defaultLactateUnit = "(mmol/L)";





        public VitalsBloodGasesDTO()
        {
            // Key is the display name lowercased with spaces removed, e.g. "Base Excess" becomes
            // "baseexcess".
            this.pH = new VitalLab("abg", "pH", null, "ph", this.defaultPHUnit);
            this.pCO2 = new VitalLab("abg", "pCO2", null, "pco2", this.defaultpCO2Unit);
            this.pO2 = new VitalLab("abg", "pO2", null, "po2", this.defaultpO2Unit);
            this.BaseExcess = new VitalLab("abg", "Base Excess", null, "baseexcess", this.defaultBaseExcessUnit);
            this.HCO3 = new VitalLab("abg", "HCO3", null, "hco3", this.defaultHCO3Unit);
            this.SaO2 = new VitalLab("abg", "SaO2", null, "sao2", this.defaultSaO2Unit);
            this.FiO2 = new VitalLab("abg", "FiO2", null, "fio2", this.defaultFiO2Unit);
            this.Lactate = new VitalLab("abg", "Lactate", null, "lactate", this.defaultLactateUnit);
        }

        public VitalsBloodGasesDTO(VitalsLabsAbg abgs)
        {
            // Units come from the record as stored, so a null unit there stays null even where a
            // default exists.
            this.pH = new VitalLab("abg", "pH", abgs.PH, "ph", abgs.PHUnit);
            this.pCO2 = new VitalLab("abg", "pCO2", abgs.PCo2, "pco2", abgs.PCo2Unit);
            this.pO2 = new VitalLab("abg", "pO2", abgs.PO2, "po2", abgs.PO2Unit);
            this.BaseExcess = new VitalLab("abg", "Base Excess", abgs.BaseExcess, "baseexcess", abgs.BaseExcessUnit);
            this.HCO3 = new VitalLab("abg", "HCO3", abgs.Hco3, "hco3", abgs.Hco3Unit);
            this.SaO2 = new VitalLab("abg", "SaO2", abgs.SaO2, "sao2", abgs.SaO2Unit);
            this.FiO2 = new VitalLab("abg", "FiO2", abgs.FiO2, "fio2", abgs.FiO2Unit);
            this.Lactate = new VitalLab("abg", "Lactate", abgs.Lactate, "lactate", abgs.LactateUnit);
        }
    }

    /// <summary>
    /// Nine biochemistry tests.
    /// </summary>
    public class VitalsBioDTO
    {
        public VitalLab Na { get; set; }
        public VitalLab K { get; set; }
        public VitalLab Urea { get; set; }
        public VitalLab Creatinine { get; set; }
        public VitalLab Mg2 { get; set; }
        public VitalLab AdjustedCa { get; set; }
        public VitalLab CRP { get; set; }
        public VitalLab Bicarb { get; set; }
        public VitalLab TropT { get; set; }

        /// <summary>
        /// Used only when no record is given.
        /// </summary>
        private string defaultNaUnit = "(mEq/L)";
        private string defaultKUnit = "(mEq/L)";
        private string defaultUreaUnit = "(mg/dL)";
        private string defaultCreatinineUnit = "(mg/dL)";
        private string defaultMg2Unit = "(mg/dL)";
        private string defaultAdjustedCaUnit = "(g/dL)";
        private string defaultCRPUnit = "(mg/dL)";
        private string defaultBicarbUnit = "(mEq/L)";
        private string defaultTropTUnit = "(ng/mL)";

        public VitalsBioDTO()
        {
            this.Na = new VitalLab("bio", "Na", null, "na", this.defaultNaUnit);
            this.K = new VitalLab("bio", "K", null, "k", this.defaultKUnit);
            this.Urea = new VitalLab("bio", "Urea", null, "urea", this.defaultUreaUnit);
            this.Creatinine = new VitalLab("bio", "Creatinine", null, "creatinine", this.defaultCreatinineUnit);
            this.Mg2 = new VitalLab("bio", "Mg2", null, "mg2", this.defaultMg2Unit);
            this.AdjustedCa = new VitalLab("bio", "Adjusted Ca", null, "adjustedca", this.defaultAdjustedCaUnit);
            this.CRP = new VitalLab("bio", "CRP", null, "crp", this.defaultCRPUnit);
            this.Bicarb = new VitalLab("bio", "Bicarb", null, "bicarb", this.defaultBicarbUnit);
            this.TropT = new VitalLab("bio", "Troponin T", null, "tropt", this.defaultTropTUnit);
        }

        /// <summary>
        /// The bio record is dereferenced for every test, so it must not be null.
        /// </summary>
        public VitalsBioDTO(VitalsLabsBio bio)
        {
            this.Na = new VitalLab("bio", "Na", bio.Na, "na", bio.NaUnit);
            this.K = new VitalLab("bio", "K", bio.K, "k", bio.KUnit);
            this.Urea = new VitalLab("bio", "Urea", bio.Urea, "urea", bio.UreaUnit);
            this.Creatinine = new VitalLab("bio", "Creatinine", bio.Creatinine, "creatinine", bio.CreatinineUnit);
            // Record and DTO names differ for three tests (Mg to Mg2, Crp to CRP, Troponin to
            // TropT); keys follow the DTO names.
            this.Mg2 = new VitalLab("bio", "Mg2", bio.Mg, "mg2", bio.MgUnit);
            this.AdjustedCa = new VitalLab("bio", "Adjusted Ca", bio.AdjustedCa, "adjustedca", bio.AdjustedCaUnit);
            this.CRP = new VitalLab("bio", "CRP", bio.Crp, "crp", bio.CrpUnit);
            this.Bicarb = new VitalLab("bio", "Bicarb", bio.Bicarb, "bicarb", bio.BicarbUnit);
            this.TropT = new VitalLab("bio", "Troponin T", bio.Troponin, "tropt", bio.TroponinUnit);
        }
    }

    /// <summary>
    /// Eleven haematology tests.
    /// </summary>
    public class VitalsHemaDTO
    {
        public VitalLab Hb { get; set; }
        public VitalLab WCC { get; set; }
        public VitalLab PLT { get; set; }
        public VitalLab MCV { get; set; }
        public VitalLab HCT { get; set; }
        public VitalLab ESR { get; set; }
        public VitalLab DDimer { get; set; }
        public VitalLab PT { get; set; }
        public VitalLab APTT { get; set; }
        public VitalLab Fibrinogen { get; set; }
        public VitalLab INR { get; set; }

        private string defaultHbUnit = "(g/dL)";
        private string defaultWCCUnit = "(10³/µL)";
        private string defaultPLTUnit = "(10³/µL)";
        private string defaultMCVUnit = "(fL)";
        private string defaultHCTUnit = "(%)";
        private string defaultESRUnit = "(mm/h)";
        private string defaultDDimerUnit = "(µg/mL)";
        private string defaultPTUnit = "(s)";
        private string defaultAPTTUnit = "(s)";
        private string defaultFibrinogenUnit = "(mg/dL)";
        /// <summary>
        /// INR has no unit, so it stays null like pH.
        /// </summary>
        private string defaultINRUnit = null;

        public VitalsHemaDTO()
        {
            this.Hb = new VitalLab("hema", "Hb", null, "hb", this.defaultHbUnit);
            // The WCC property is labelled "WBC" while its key stays "wcc".
            this.WCC = new VitalLab("hema", "WBC", null, "wcc", this.defaultWCCUnit);
            this.PLT = new VitalLab("hema", "PLT", null, "plt", this.defaultPLTUnit);
            this.MCV = new VitalLab("hema", "MCV", null, "mcv", this.defaultMCVUnit);
            this.HCT = new VitalLab("hema", "HCT", null, "hct", this.defaultHCTUnit);
            this.ESR = new VitalLab("hema", "ESR", null, "esr", this.defaultESRUnit);
            this.DDimer = new VitalLab("hema", "D-Dimer", null, "ddimer", this.defaultDDimerUnit);
            this.PT = new VitalLab("hema", "PT", null, "pt", this.defaultPTUnit);
            this.APTT = new VitalLab("hema", "APTT", null, "aptt", this.defaultAPTTUnit);
            this.Fibrinogen = new VitalLab("hema", "Fibrinogen", null, "fibrinogen", this.defaultFibrinogenUnit);
            this.INR = new VitalLab("hema", "INR", null, "inr", this.defaultINRUnit);
        }

        /// <summary>
        /// The haem record is dereferenced for every test, so it must not be null.
        /// </summary>
        public VitalsHemaDTO(VitalsLabsHema haem)
        {
            this.Hb = new VitalLab("hema", "Hb", haem.Hb, "hb", haem.HbUnit);
            this.WCC = new VitalLab("hema", "WBC", haem.Wcc, "wcc", haem.WccUnit);
            this.PLT = new VitalLab("hema", "PLT", haem.Plt, "plt", haem.PltUnit);
            this.MCV = new VitalLab("hema", "MCV", haem.Mcv, "mcv", haem.McvUnit);
            this.HCT = new VitalLab("hema", "HCT", haem.Hct, "hct", haem.HctUnit);
            this.ESR = new VitalLab("hema", "ESR", haem.Esr, "esr", haem.EsrUnit);
            this.DDimer = new VitalLab("hema", "D-Dimer", haem.DDimer, "ddimer", haem.DDimerUnit);
            this.PT = new VitalLab("hema", "PT", haem.Pt, "pt", haem.PtUnit);
            this.APTT = new VitalLab("hema", "APTT", haem.Aptt, "aptt", haem.ApttUnit);
            this.Fibrinogen = new VitalLab("hema", "Fibrinogen", haem.Fibrinogen, "fibrinogen", haem.FibrinogenUnit);
            this.INR = new VitalLab("hema", "INR", haem.Inr, "inr", haem.InrUnit);
        }
    }

    /// <summary>
    /// One lab test entry; Field holds the panel tag and a null Value means no result is set.
    /// </summary>
    public class VitalLab
    {
        public string Field { get; set; }
        public string Name { get; set; }
        public double? Value { get; set; }
        public string Key { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// Arguments run field, name, value, key, unit, which is not the order VitalParam takes, so
        /// calls that mix the two should be checked.
        /// </summary>
        public VitalLab(string field, string name, double? value, string key, string unit)
        {
            this.Field = field;
            this.Name = name;
            this.Value = value;
            this.Key = key;
            this.Unit = unit;
        }
    }
}

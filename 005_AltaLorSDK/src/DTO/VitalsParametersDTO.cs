/*
 * Presents six bedside vital signs as VitalParam entries, each with a display name, a nullable
 * value, a camel-case key and a unit string. The record-based constructor copies values from a
 * VitalsParameters record and the parameterless one leaves them all null. Units are written out in
 * both constructors, not read from the record, so a unit change has to be made in both.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class VitalsParametersDTO
    {
        public VitalParam HeartRate { get; set; }
        public VitalParam Systolic { get; set; }
        public VitalParam Diastolic { get; set; }
        public VitalParam SpO2 { get; set; }
        public VitalParam EtCO2 { get; set; }
        public VitalParam Temp { get; set; }

        /// <summary>
        /// parameters must not be null; each of its six values is read directly.
        /// </summary>
        public VitalsParametersDTO(VitalsParameters parameters)
        {
            this.HeartRate = new VitalParam("Heart Rate", parameters.HeartRate, "heartRate", "(bpm)");
            this.Systolic = new VitalParam("Systolic", parameters.Systolic, "systolic", "(mmHg)");
            this.Diastolic = new VitalParam("Diastolic", parameters.Diastolic, "diastolic", "(mmHg)");
            this.SpO2 = new VitalParam("SpO2", parameters.Spo2, "spo2", "(percent)");
            this.EtCO2 = new VitalParam("EtCO2", parameters.Etco2, "etco2", "(kPa)");
            this.Temp = new VitalParam("Temperature", parameters.Temp, "temp", "(°C)");
        }

        public VitalsParametersDTO()
        {
            this.HeartRate = new VitalParam("Heart Rate", null, "heartRate", "(bpm)");
            this.Systolic = new VitalParam("Systolic", null, "systolic", "(mmHg)");
            this.Diastolic = new VitalParam("Diastolic", null, "diastolic", "(mmHg)");
            this.SpO2 = new VitalParam("SpO2", null, "spo2", "(percent)");
            this.EtCO2 = new VitalParam("EtCO2", null, "etco2", "(kPa)");
            this.Temp = new VitalParam("Temperature", null, "temp", "(°C)");
        }
    }

    public class VitalParam
    {

        public string Name { get; set; }
        public double? Value { get; set; }
        public string Unit { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Key is the third argument and the unit the fourth, unlike VitalLab, which takes the key
        /// fourth and the unit fifth.
        /// </summary>
        public VitalParam(string name, double? value, string key, string units)
        {
            this.Name = name;
            this.Value = value;
            this.Key = key;
            this.Unit = units;
        }
    }
}

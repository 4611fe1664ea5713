/*
 * Groups parallel lists of integer positions that mark phases within a run of samples, plus one
 * list of flags for detected patient effort. LastBreathChartData reads the first StartInsp and
 * EndExp entries as indices into ASLProcessedData.Data.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.ASLData
{
    public class ASLBreathIndices
    {
        public List<int> StartPatInspEffort { get; set; }
        public List<bool> PatientEffortDetected { get; set; }
        public List<int> StartInsp { get; set; }
        public List<int> VolMax { get; set; }

        public List<int> StartExp { get; set; }

        public List<int> EndExp { get; set; }

        public List<int> AirwayPressureEqualsMin { get; set; }
        public List<int> AirwayPressureEqualsPEEP { get; set; }
        public List<int> EndPatientInspEffort { get; set; }
        public List<int> PeakPressure { get; set; }

        /// <summary>
        /// Every list starts empty rather than null, so callers can Add or call Any() straight
        /// away.
        /// </summary>
        public ASLBreathIndices()
        {
            StartPatInspEffort = new List<int>();
            PatientEffortDetected = new List<bool>();
            StartInsp = new List<int>();
            VolMax = new List<int>();
            StartExp = new List<int>();
            EndExp = new List<int>();
            AirwayPressureEqualsMin = new List<int>();
            AirwayPressureEqualsPEEP = new List<int>();
            EndPatientInspEffort = new List<int>();
            PeakPressure = new List<int>();
        }
    }
}

/*
 * Collects the metrics of one breath, such as pressures, volumes, timings, flow, work of breathing
 * and minute volume, as settable doubles plus one string.
 */
namespace AltaLor.SDK.DataModels.ASLData
{
    public class ASLBreathByBreathData
    {
        public double Ppeak { get; set; }

        public double BreathRate { get; set; }

        public double InspVt { get; set; }

        public double ExpVt { get; set; }
        public double PEEP { get; set; }
        public double ITime { get; set; }

        public double ETime { get; set; }
        public double IERatio { get; set; }

        public double PeakFlow { get; set; }
        public double Pplat { get; set; }
        public double Pmean { get; set; }

        public double AutoPEEP { get; set; }

        public double TimeToTrigger { get; set; }

        public double P_01 { get; set; }

        public double PatientWOB { get; set; }

        public double TotalSysWOB { get; set; }

        public string ProperIERation { get; set; }
        public double MV { get; set; }
        public double StartTime { get; set; }
        /// <summary>
        /// The doubles would start at 0 anyway; the assignment that changes a default is
        /// ProperIERation, which becomes an empty string rather than null, so a fresh instance can
        /// be read without a null check.
        /// </summary>
        public ASLBreathByBreathData()
        {
            AutoPEEP = 0.0;
            BreathRate = 0.0;
            ETime = 0.0;
            ExpVt = 0.0;
            InspVt = 0.0;
            ITime = 0.0;
            PatientWOB = 0.0;
            TotalSysWOB = 0.0;
            IERatio = 0.0;
            ProperIERation = "";
            P_01 = 0.0;
            PeakFlow = 0.0;
            PEEP = 0.0;
            Pmean = 0.0;
            Ppeak = 0.0;
            TimeToTrigger = 0.0;
            Pplat = 0.0;
            MV = 0.0;
            StartTime = 0.0;
        }
    }
}

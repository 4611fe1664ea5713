/*
 * Plain set of doubles for one reduced sample: breath number, volumes, flows and pressures per
 * chamber, plus vent volume, flow and pressure, with no logic.
 */
namespace AltaLor.SDK.DataModels.ASLData
{
    public class ASLReducedData
    {
        public double BreathFileNum { get; set; }

        public double VolCompInFRC { get; set; }

        public double AirwayPressure { get; set; }

        public double MusclePressure { get; set; }

        public double TotalVol { get; set; }

        public double TotalFlow { get; set; }

        public double Chamber1Pressure { get; set; }

        public double Chamber2Pressure { get; set; }

        public double Chamber1Volume { get; set; }

        public double Chamber2Volume { get; set; }

        public double Chamber1Flow { get; set; }

        public double Chamber2Flow { get; set; }

        public double TracheaPressure { get; set; }

        public double VentVolume { get; set; } 

        public double VentFlow { get; set; } 

        public double VentPressure { get; set; }

        /// <summary>
        /// Leaves every property at 0.
        /// </summary>
        public ASLReducedData()
        {
            
        }
    }
}

/*
 * One sample of waveform readings for a debrief at a given Time: pressures, flow, volumes and
 * chest compression are all doubles, stored next to the CPR display values.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefWaveformData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public double AirwayPressure { get; set; }
        public double Chamber1Pressure { get; set; }
        public double Chamber2Pressure { get; set; }
        public double MusclePressure { get; set; }
        public double Flow { get; set; }
        public double TotalVolume { get; set; }
        public double Chamber1Volume { get; set; }
        public double Chamber2Volume { get; set; }
        public double TidalVolume { get; set; }
        public double ChestCompression { get; set; }
        public int ChangeOver { get; set; }
        /// <summary>
        /// The CPR display values use narrower types than the other readings: the average depth is
        /// a float and the average frequency is an int.
        /// </summary>
        public float DisplayAvgCPRDepth { get; set; }
        public int DisplayAvgCPRFrequency { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

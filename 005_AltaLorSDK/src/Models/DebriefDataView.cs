/*
 * A flat row of pressure and volume readings at one TimeSpan, tagged with an integer debrief id
 * and holding no reference to a Debriefs object.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefDataView
    {
        public TimeSpan Time { get; set; }
        public double AirwayPressure { get; set; }
        public double Chamber1Pressure { get; set; }
        public double Chamber2Pressure { get; set; }
        public double MusclePressure { get; set; }
        public double TotalVolume { get; set; }
        public double Chamber1Volume { get; set; }
        public double Chamber2Volume { get; set; }
        public double TidalVolume { get; set; }
        public int DebriefId { get; set; }
    }
}

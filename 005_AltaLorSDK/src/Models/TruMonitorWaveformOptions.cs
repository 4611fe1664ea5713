/*
 * Describes one waveform option by id, type, description and image path, with upper and lower
 * limits that may each be null.
 */
using System;

namespace AltaLor.SDK.Models
{
    public partial class TruMonitorWaveformOptions
    {
        public string Description { get; set; }
        public string Type { get; set; }
        public int WaveformId { get; set; }
        public string ImagePath { get; set; }
        public double? UpperLimit { get; set; }
        public double? LowerLimit { get; set; }
    }
}

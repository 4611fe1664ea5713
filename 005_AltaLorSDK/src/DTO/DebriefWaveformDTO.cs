/*
 * Converts one stored waveform sample into a display point: time becomes a TimeSpan, the chest
 * compression sign is flipped, and the changeover counter becomes a one-sample marker. The marker
 * relies on two static fields shared by every instance. Samples must therefore be converted one at
 * a time in time order; converting two recordings interleaved would mix their state.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefWaveformDTO
    {
        public TimeSpan Time { get; set; }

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
        /// <summary>
        /// -50 on the first sample after the counter rises, otherwise 0.
        /// </summary>
        public int ChangeOver { get; set; }

        public float DisplayAvgCPRDepth { get; set; }
        public int DisplayAvgCPRFrequency { get; set; }
        /// <summary>
        /// Last changeover count and time seen by any instance; the count is reset to 0 only by the
        /// step-back check.
        /// </summary>
        static int _lastChangeOver { get; set; }
        static TimeSpan _lastTime { get; set; }

        public DebriefWaveformDTO()
        {
        }

        public DebriefWaveformDTO(DebriefWaveformData data)
        {
            Time = TimeSpan.FromSeconds(data.Time);

            AirwayPressure = data.AirwayPressure;
            Chamber1Pressure = data.Chamber1Pressure;
            Chamber2Pressure = data.Chamber2Pressure;
            MusclePressure = data.MusclePressure;
            Flow = data.Flow;
            TotalVolume = data.TotalVolume;
            Chamber1Volume = data.Chamber1Volume;
            Chamber2Volume = data.Chamber2Volume;
            TidalVolume = data.TidalVolume;
            ChestCompression = -data.ChestCompression;
            // A step back in time or count means a new session has started
            if (Time < _lastTime || data.ChangeOver < _lastChangeOver)
                _lastChangeOver = 0;
            _lastTime = Time;
            // Must be only once per changeover
            ChangeOver = (_lastChangeOver < data.ChangeOver) ? -50 : 0;
            _lastChangeOver = data.ChangeOver;
            DisplayAvgCPRDepth = data.DisplayAvgCPRDepth;
            DisplayAvgCPRFrequency = data.DisplayAvgCPRFrequency;
        }
    }
}

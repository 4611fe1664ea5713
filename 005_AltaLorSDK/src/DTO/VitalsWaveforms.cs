/*
 * Holds ECG, BP, SpO2 and EtCO2 waveform entries, each a VitalWaveform with a display name, a
 * nullable value and a lowercase key. The parameterless constructor leaves every value null; the
 * other copies each nullable value from a VitalsWaveforms record, so an absent value stays null.
 */
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class VitalsWaveformsDTO
    {
        public VitalWaveform EcgWaveform { get; set; }
        public VitalWaveform BpWaveform { get; set; }
        public VitalWaveform SpO2Waveform { get; set; }
        public VitalWaveform EtCO2Waveform { get; set; }

        public VitalsWaveformsDTO()
        {
            EcgWaveform = new VitalWaveform("ECG", null, "ecg");
            BpWaveform = new VitalWaveform("BP", null, "bp");
            SpO2Waveform = new VitalWaveform("SpO2", null, "spo2");
            EtCO2Waveform = new VitalWaveform("EtCO2", null, "etco2");

        }

        /// <summary>
        /// waveforms must not be null, since each of its four properties is read directly.
        /// </summary>
        public VitalsWaveformsDTO(VitalsWaveforms waveforms)
        {
            EcgWaveform = new VitalWaveform("ECG", waveforms.Ecg.HasValue ? waveforms.Ecg : null, "ecg");
            BpWaveform = new VitalWaveform("BP", waveforms.Bp.HasValue ? waveforms.Bp : null, "bp");
            SpO2Waveform = new VitalWaveform("SpO2", waveforms.SpO2.HasValue ? waveforms.SpO2 : null, "spo2");
            EtCO2Waveform = new VitalWaveform("EtCO2", waveforms.EtCo2.HasValue ? waveforms.EtCo2 : null, "etco2");

        }
    }
    public class VitalWaveform
    {
        public string Name { get; set; }
        public double? Value { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Unlike VitalParam and VitalLab, a waveform carries no unit.
        /// </summary>
        public VitalWaveform(string name, double? value, string key)
        {
            Name = name;
            Value = value;
            Key = key;
        }


    }



}

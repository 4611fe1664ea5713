/*
 * Defines which patient mechanics are requested from the Pulse engine at startup, plus the
 * sampling constants. The requests are two lists of id, display name, Pulse data name and unit.
 * eData gives the index of each value in the pulled data array and depends on the order of those
 * two lists. VentMechanicItemMetadataLegend turns a request list into metadata records with the
 * units as text, and looks the records up by Pulse name or by id.
 */
using Newtonsoft.Json;
using Pulse.CDM;
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase
{
    public static class StartupInfo 
    {

        /// <summary>
        /// Ids are matched elsewhere as plain strings; for example, VentLoopsBuilder reads
        /// "breathState". A null unit marks a unitless value, which here means FiO2 and
        /// BreathState.
        /// </summary>
        public static readonly List<(string id,
            string name,
            string pulseId,
            Pulse.CDM.Unit Unit)> PatientMechanicRequests =
            new List<(string id, string name, string pulseId, Unit Unit)>()
            {
                (id: "peakInspiratoryPressure", name: "PIP", pulseId: "PeakInspiratoryPressure", Unit: Pulse.CDM.PressureUnit.cmH2O),
                (id: "positiveEndExpiratoryPressure", name: "PEEP", pulseId: "PositiveEndExpiratoryPressure", Unit: Pulse.CDM.PressureUnit.cmH2O),
                (id: "inspiratoryTidalVolume", name: "Inspiratory Tidal Volume", pulseId: "InspiratoryTidalVolume", Unit: Pulse.CDM.VolumeUnit.mL),
                (id: "expiratoryTidalVolume", name: "Expiratory Tidal Volume", pulseId: "ExpiratoryTidalVolume", Unit: Pulse.CDM.VolumeUnit.mL),
                (id: "tidalVolume", name: "Total Tidal Volume", pulseId: "TidalVolume", Unit: Pulse.CDM.VolumeUnit.mL),
                (id: "meanAirwayPressure", name: "Mean Airway Pressure", pulseId: "MeanAirwayPressure", Unit: Pulse.CDM.PressureUnit.cmH2O),
                (id: "minuteVentilation", name: "Minute Ventilation", pulseId: "TotalPulmonaryVentilation", Unit: Pulse.CDM.VolumePerTimeUnit.L_Per_min),
                (id: "fractionInspiredOxygen", name: "FiO2", pulseId: "FractionInspiredOxygen", Unit: null),
                (id: "respirationRate", name: "RR", pulseId: "RespirationRate", Unit: Pulse.CDM.FrequencyUnit.Per_min),
                (id: "breathState", name: "Breath State", pulseId: "BreathState", Unit: null),
            };
        /// <summary>
        /// The builders in this document pick samples by these ids, "airwayPressure",
        /// "totalLungVolume" and "inspiratoryFlow", so the strings must match in both places.
        /// Reordering either list, or inserting into it, shifts the indexes that eData sets by
        /// hand.
        /// </summary>
        public static readonly List<(string id,
            string name,
            string pulseId,
            Pulse.CDM.Unit Unit)> PatientMechanicWaveformRequests =
            new List<(string id, string name, string pulseId, Pulse.CDM.Unit Unit)>()
            {
                    (id: "airwayPressure", name: "Airway Pressure", pulseId: "AirwayPressure", Unit: Pulse.CDM.PressureUnit.cmH2O),
                    (id: "totalLungVolume", name: "Total Lung Volume", pulseId: "TotalLungVolume", Unit: Pulse.CDM.VolumeUnit.mL),
                    (id: "inspiratoryFlow", name: "Insp Flow", pulseId: "InspiratoryFlow", Unit: Pulse.CDM.VolumePerTimeUnit.L_Per_min),
            };

        public static readonly int DataPointFrequency = 50; // data points per second, 50 per second, Since we are sending every 20 millisecond
        public static readonly int WaveformDuration = 20; // How many seconds of waveforms 
        /// <summary>
        /// At 50 points per second, 20 seconds of waveform is 1000 points, and a 4-second window is
        /// 200 points.
        /// </summary>
        public static readonly int PeakDuration = 4; // How many second backwards to build the peaks
    }

    /// <summary>
    /// Index of each value in the engine's PullData() array: the time first, then one value per
    /// data request in StartupInfo's order (PatientMechanicRequests, then PatientMechanicWaveformRequests).
    /// </summary>
    public enum eData
    {
        /// <summary>
        /// Example: time is index 0, and the ten PatientMechanicRequests take 1 to 10, ending with
        /// BreathState. The three waveform requests take 11 to 13. PlateauPressure_cmH2O shares the
        /// value 11, so converting 11 back to a name may give either name.
        /// </summary>
        SimTime_s, PeakInspiratoryPressure_cmH2O, PositiveEndExpiratoryPressure_cmH2O, InspiratoryTidalVolume_mL,
        ExpiratoryTidalVolume_mL, TidalVolume_mL, MeanAirwayPressure_cmH2O, TotalPulmonaryVentilation_L_Per_min,
        FractionInspiredOxygen, RespirationRate_Per_min, BreathState, AirwayPressure_cmH2O, TotalLungVolume_mL,
        InspiratoryFlow_L_Per_min,
        // Read after a hold, the airway pressure is the plateau pressure.
        PlateauPressure_cmH2O = AirwayPressure_cmH2O
    }

    /// <summary>
    /// Values are fixed at construction, and Units is "" for a unitless entry.
    /// </summary>
    public class VentMechanicItemMetadata
    {
        public readonly string Id;
        public readonly string Name;
        public readonly string PulseId;
        public readonly string Units;

        public VentMechanicItemMetadata(string id_in, string name_in, string pulseId_in, string units_in)
        {
            Id = id_in;
            Name = name_in;
            PulseId = pulseId_in;
            Units = units_in;
        }
    }

    public class VentMechanicItemMetadataLegend
    {
        public List<VentMechanicItemMetadata> patientMechanics { get; set; }

        /// <summary>
        /// The ? annotation does not stop null: a null list throws NullReferenceException when
        /// Count is read, and an empty list throws ArgumentException.
        /// </summary>
        public VentMechanicItemMetadataLegend(List<(string id, string name, string pulseId, Pulse.CDM.Unit Unit)>? ventMechanicsMetaData_startup)
        {
            // Start list 
            patientMechanics = new List<VentMechanicItemMetadata>();

            if (ventMechanicsMetaData_startup.Count == 0) 
                throw new ArgumentException("Double check the startup patient mechanic data");

            foreach (var metadata in ventMechanicsMetaData_startup)
            {
                // The unit text comes from the Pulse unit's ToString, and a null unit becomes "".
                VentMechanicItemMetadata vent = new VentMechanicItemMetadata(metadata.id, metadata.name, metadata.pulseId, (metadata.Unit == null) ? "" : metadata.Unit.ToString());
                patientMechanics.Add(vent);
            }
        }

        /// <summary>
        /// Returns the first entry with that Pulse name, or null. Ids and Pulse names can differ:
        /// "minuteVentilation" is found here only as "TotalPulmonaryVentilation".
        /// </summary>
        public VentMechanicItemMetadata GetEntryByPulseId(string pulseId_in)
        {
            return patientMechanics.Find(entry => entry.PulseId == pulseId_in);
        }

        /// <summary>
        /// Matches the id, such as "breathState", not the Pulse name, and returns null when there
        /// is no match.
        /// </summary>
        public VentMechanicItemMetadata GetEntryByRespiSimId(string respiSimId_in)
        {
            return patientMechanics.Find(entry => entry.Id == respiSimId_in);
        }
    }
}

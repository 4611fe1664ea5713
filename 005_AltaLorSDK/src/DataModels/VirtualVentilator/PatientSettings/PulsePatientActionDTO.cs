/*
 * Holds patient respiratory settings in four objects: airway resistances, lung compliances,
 * respiratory muscle pressures and breath timing. Each value is a tuple of a number and the
 * Pulse.CDM unit it is measured in, so the number can only be read together with its unit.
 */
using Pulse.CDM;
using System.Linq;

namespace AltaLor.SDK.DataModels.VirtualVentilator.PatientSettings
{
    /// <summary>
    /// The constructor creates all four parts, so none is null on a new object. Each tuple inside
    /// holds 0 and the default of its unit type until it is set.
    /// </summary>
    public class PulsePatientActionDTO
    {
        #region - Virtual Ventilator Patient properties related to Pulse Respiratory actions

        #region Respiratory - Resistance

        public VirtualVent_RespiratoryAction_Resistance Resistance;
        

        #endregion

        #region Respiratory - Compliance
        public VirtualVent_RespiratoryAction_Compliance Compliance;
        

        #endregion

        #region Respiratory - Muscle Pressure

        public VirtualVent_RespiratoryAction_MusclePressure MusclePressure;

        

        #endregion

        #region Respiratory - Time

    
        public VirtualVent_RespiratoryAction_Time Time;

        

        #endregion

        #endregion

        #region - Constructor 
        /// <summary>
        /// Constructor - default
        /// </summary>
        public PulsePatientActionDTO()
        {
            Resistance = new VirtualVent_RespiratoryAction_Resistance();

            Compliance = new VirtualVent_RespiratoryAction_Compliance();



            MusclePressure = new VirtualVent_RespiratoryAction_MusclePressure();

     


            Time = new VirtualVent_RespiratoryAction_Time();
        }
        #endregion
    }

    #region - Classes that represents the data that was originally from Pulse.RequestResistance.... actions

    #region Respiratory - Resistance

    /// <summary>
    /// Six resistances: inspiratory and expiratory, for the upper airway and for each lung side.
    /// Because these are fields, a caller can assign UpperInspiratoryResistance.Item1 in place.
    /// Json.NET writes each tuple as Item1 and Item2.
    /// </summary>
    public class VirtualVent_RespiratoryAction_Resistance
    {
        public (double, PressureTimePerVolumeUnit) UpperInspiratoryResistance;
        public (double, PressureTimePerVolumeUnit) UpperExpiratoryResistance;
        public (double, PressureTimePerVolumeUnit) LeftInspiratoryResistance;
        public (double, PressureTimePerVolumeUnit) LeftExpiratoryResistance;
        public (double, PressureTimePerVolumeUnit) RightInspiratoryResistance;
        public (double, PressureTimePerVolumeUnit) RightExpiratoryResistance;
    }

    #endregion


    #region Respiratory - Compliance

    /// <summary>
    /// For each lung side: a begin volume, an end volume and a compliance, each with its own unit.
    /// </summary>
    public class VirtualVent_RespiratoryAction_Compliance
    {
        public (double, VolumeUnit) LeftBeginVolume;
        public (double, VolumeUnit) LeftEndVolume;
        public (double, VolumePerPressureUnit) LeftCompliance;
        public (double, VolumeUnit) RightBeginVolume;
        public (double, VolumeUnit) RightEndVolume;
        public (double, VolumePerPressureUnit) RightCompliance;
    }

    #endregion


    #region Respiratory - Muscle Pressure

    /// <summary>
    /// Peak muscle pressure for inspiration and for expiration, each paired with a PressureUnit.
    /// </summary>
    public class VirtualVent_RespiratoryAction_MusclePressure
    {
        public (double, PressureUnit) InspiratoryPeakPressure;
        public (double, PressureUnit) ExpiratoryPeakPressure;
    }

    #endregion


    #region Respiratory - Time

    /// <summary>
    /// Durations of the breath phases, each paired with a TimeUnit.
    /// </summary>
    public class VirtualVent_RespiratoryAction_Time
    {
        public (double, TimeUnit) InspiratoryRiseTime;
        public (double, TimeUnit) InspiratoryHoldTime;
        public (double, TimeUnit) InspiratoryReleaseTime;
        public (double, TimeUnit) InspiratoryToExpiratoryPauseTime;
        public (double, TimeUnit) ExpiratoryRiseTime;
        public (double, TimeUnit) ExpiratoryHoldTime;
        public (double, TimeUnit) ExpiratoryReleaseTime;
        public (double, TimeUnit) ResidueTime;
    }

    #endregion


    #endregion
}

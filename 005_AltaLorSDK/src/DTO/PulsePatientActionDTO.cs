/*
 * Groups four respiratory action settings, Resistance, Compliance, MusclePressure and Time, as
 * public fields rather than properties.
 */
namespace AltaLor.SDK.DTO
{
    public class PulsePatientActionDTO
    {
        public VirtualVent_RespiratoryAction_Resistance Resistance;
        public VirtualVent_RespiratoryAction_Compliance Compliance;
        public VirtualVent_RespiratoryAction_MusclePressure MusclePressure;
        public VirtualVent_RespiratoryAction_Time Time;

        /// <summary>
        /// Each field starts as a new instance, so callers can set its members without creating it
        /// first.
        /// </summary>
        public PulsePatientActionDTO()
        {
            Resistance = new VirtualVent_RespiratoryAction_Resistance();
            Compliance = new VirtualVent_RespiratoryAction_Compliance();
            MusclePressure = new VirtualVent_RespiratoryAction_MusclePressure();
            Time = new VirtualVent_RespiratoryAction_Time();
        }
    }
}

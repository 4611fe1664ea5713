/*
 * Pairs the inspiratory and expiratory peak muscle pressures, each with its Pulse pressure unit.
 */
using Pulse.CDM;

namespace AltaLor.SDK.DTO;

public class VirtualVent_RespiratoryAction_MusclePressure
{
    public (double Value, PressureUnit Unit) InspiratoryPeakPressure;
    public (double Value, PressureUnit Unit) ExpiratoryPeakPressure;
}

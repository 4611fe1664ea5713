/*
 * Holds six airway resistances, inspiratory and expiratory, for the upper airway and for each
 * lung. Each is a value paired with its Pulse pressure-time-per-volume unit.
 */
using Pulse.CDM;

namespace AltaLor.SDK.DTO;

public class VirtualVent_RespiratoryAction_Resistance
{
    public (double Value, PressureTimePerVolumeUnit Unit) UpperInspiratoryResistance;
    public (double Value, PressureTimePerVolumeUnit Unit) UpperExpiratoryResistance;
    public (double Value, PressureTimePerVolumeUnit Unit) LeftInspiratoryResistance;
    public (double Value, PressureTimePerVolumeUnit Unit) LeftExpiratoryResistance;
    public (double Value, PressureTimePerVolumeUnit Unit) RightInspiratoryResistance;
    public (double Value, PressureTimePerVolumeUnit Unit) RightExpiratoryResistance;
}

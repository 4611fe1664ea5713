/*
 * Holds the begin and end volumes and the compliance for each lung in a virtual ventilator
 * respiratory action, with each value paired with its Pulse unit.
 */
using Pulse.CDM;

namespace AltaLor.SDK.DTO;

public class VirtualVent_RespiratoryAction_Compliance
{
    public (double Value, VolumeUnit Unit) LeftBeginVolume;
    public (double Value, VolumeUnit Unit) LeftEndVolume;
    public (double Value, VolumePerPressureUnit Unit) LeftCompliance;
    public (double Value, VolumeUnit Unit) RightBeginVolume;
    public (double Value, VolumeUnit Unit) RightEndVolume;
    public (double Value, VolumePerPressureUnit Unit) RightCompliance;
}

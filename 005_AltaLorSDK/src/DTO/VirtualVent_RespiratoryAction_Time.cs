/*
 * Holds the timing segments of a respiratory cycle, from inspiratory rise through expiratory
 * release, plus a residue time. Each segment is a value paired with its Pulse time unit, and no
 * range is checked here.
 */
using Pulse.CDM;

namespace AltaLor.SDK.DTO;

public class VirtualVent_RespiratoryAction_Time
{
    public (double Value, TimeUnit Unit) InspiratoryRiseTime;
    public (double Value, TimeUnit Unit) InspiratoryHoldTime;
    public (double Value, TimeUnit Unit) InspiratoryReleaseTime;
    public (double Value, TimeUnit Unit) InspiratoryToExpiratoryPauseTime;
    public (double Value, TimeUnit Unit) ExpiratoryRiseTime;
    public (double Value, TimeUnit Unit) ExpiratoryHoldTime;
    public (double Value, TimeUnit Unit) ExpiratoryReleaseTime;
    public (double Value, TimeUnit Unit) ResidueTime;
}

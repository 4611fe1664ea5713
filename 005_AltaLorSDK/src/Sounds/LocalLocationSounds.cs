namespace AltaLor.SDK.Sounds;

using System.Collections.Generic;

using AltaLor.RespiScopeLib;
using AltaLor.SDK.Models;

/// <summary>
///     Used for serializing and deserializing sound lists per location.
/// </summary>
public class LocalLocationSounds
{
    public int LocationId { get; set; }

    public LocalSoundList AvailableSounds { get; set; }

    public LocalLocationSounds(AuscultationLocation al, List<LocalSounds> localSounds)
    {
        // Stores the enum's integer value, so the JSON carries a number, not the location name.
        LocationId = (int)al;
        // Copies each sound into a new list; later changes to localSounds do not show here.
        AvailableSounds = new LocalSoundList(localSounds);
    }
}

namespace AltaLor.SDK.Sounds;

using AltaLor.RespiScopeLib;

/// <summary>
///     Used for serializing and deserializing sound lists per location.
/// </summary>
public class RespiScopeLocationSounds
{
    public int LocationId { get; set; }

    /// <summary>
    /// Created empty by the constructor, so it is never null unless set to null later.
    /// </summary>
    public SoundIDList AvailableSounds { get; set; }

    public RespiScopeLocationSounds()
    {
        AvailableSounds = new SoundIDList();
    }
}

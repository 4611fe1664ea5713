/*
 * Describes one location's playback settings: a sound id, a name, a volume and a mute flag.
 */
using System;

using AltaLor.RespiScopeLib;

namespace AltaLor.SDK.Sounds;

public class LocalPlaylistEntry
{
    public AuscultationLocation Location { get; set; }
    public Guid? SoundId { get; set; }
    public string Name { get; set; }

    private int _volume;
    public int Volume
    {
        get => _volume;
        set
        {
            // Accepts 0 to 62 inclusive: 62 passes and 63 throws.
            if (value >= 63 || value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(Volume), "Volume values must be between 0 and 62.");
            }
            _volume = value;
        }
    }

    public bool Mute { get; set; }

    public LocalPlaylistEntry(AuscultationLocation al, Guid soundId = new Guid(), string? name = null, int volume = 32, bool mute = true)
    {
        Location = al;
        // The default empty Guid is stored as null, so an unset sound serializes as null.
        if (soundId == Guid.Empty)
        {
            SoundId = null;
        }
        else
        {
            SoundId = soundId;
        }

        Name = name;
        _volume = volume;
        Mute = mute;
    }
    /// <summary>
    /// Json.NET uses this public parameterless constructor and then overwrites any properties
    /// present in the JSON. Here SoundId starts as Guid.Empty rather than null.
    /// </summary>
    public LocalPlaylistEntry()
    {
        Location = AuscultationLocation.Trachea;
        SoundId = Guid.Empty;
        _volume = 32;
        Mute = true;
        Name = "";
    }
}

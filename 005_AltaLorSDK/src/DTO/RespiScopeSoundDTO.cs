/*
 * Turns one playlist entry into plain values. The location is kept twice, as its numeric enum
 * value and as its display string, and the chosen sound's description is found by indexing Sounds
 * with SoundIndex.
 */
using AltaLor.RespiScopeLib;

namespace AltaLor.SDK.DTO;

public class RespiScopeSoundDTO
{
    public int LocationId { get; set; }
    public string Location{get;set;}
    public string SoundDescription{get;set;}
    public int Volume{get;set;}
    public bool Mute{get;set;}

    public RespiScopeSoundDTO()
    {
        
    }

    public RespiScopeSoundDTO(PlaylistEntry entry)
    {
        this.LocationId=(int)entry.Location;
        this.Location=entry.Location.UserFriendlyString();
        this.SoundDescription = entry.Sounds[entry.SoundIndex].Description;
        this.Volume = entry.Volume;
        this.Mute = entry.Mute;
    }
}

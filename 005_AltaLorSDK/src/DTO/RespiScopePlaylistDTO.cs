/*
 * Turns a RespiScope playlist into a plain shape that can be serialized. The Playlist constructor
 * copies the version and breath rate, then builds each entry through RespiScopeSoundDTO. The
 * parameterless constructor starts with an empty entry list.
 */
using AltaLor.RespiScopeLib;

namespace AltaLor.SDK.DTO;

public class RespiScopePlaylistDTO
{
    public string Version { get; set; }
    public int BreathRate { get; set; }

    public List<RespiScopeSoundDTO> Entries { get; set; }

    public RespiScopePlaylistDTO()
    {
        Entries = new List<RespiScopeSoundDTO>();
    }

    public RespiScopePlaylistDTO(Playlist playlist)
    {
        this.Version = playlist.Version;
        this.BreathRate = playlist.BreathRate;
        this.Entries = playlist.Entries.ToList().ConvertAll(x => new RespiScopeSoundDTO(x));
    }
}

/*
 * Converts a local sound playlist into a list holding one LocalSoundDTO per entry, in the
 * playlist's order.
 */
using AltaLor.SDK.Sounds;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.SDK.DTO
{
    public class LocalPlaylistDTO
    {
        public List<LocalSoundDTO> Entries { get; set; }

        public LocalPlaylistDTO()
        {
            Entries = new List<LocalSoundDTO>();
        }

        public LocalPlaylistDTO(LocalPlaylist playlist)
        {
            Entries = playlist.Entries.ToList().ConvertAll(x => new LocalSoundDTO(x));
        }
    }
}

/*
 * Maps one local playlist entry to its location, sound id, volume and mute flag.
 */
using AltaLor.RespiScopeLib;
using AltaLor.SDK.Sounds;
using System;

namespace AltaLor.SDK.DTO
{
    public class LocalSoundDTO
    {
        public int LocationId { get; set; }
        public string Location { get; set; }
        public Guid? SoundId { get; set; }
        public int Volume { get; set; }
        public bool Mute { get; set; }

        public LocalSoundDTO()
        {
        }

        public LocalSoundDTO(LocalPlaylistEntry entry)
        {
            // The location is kept both as the enum's numeric value and as the text from
            // UserFriendlyString.
            LocationId = (int)entry.Location;
            Location = entry.Location.UserFriendlyString();
            SoundId = entry.SoundId;
            Volume = entry.Volume;
            Mute = entry.Mute;
        }
    }
}

/*
 * Turns a stored debrief sound record into its time and two playlists, each parsed from its own
 * JSON column.
 */
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefSoundDataDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public LocalPlaylistDTO localPlaylist { get; set; }
        public RespiScopePlaylistDTO respiscopePlaylist { get; set; }

        public DebriefSoundDataDTO()
        {
        }

        public DebriefSoundDataDTO(DebriefSoundData condition)
        {
            DebriefId = condition.DebriefId;
            Time = condition.Time;
            // The two playlists are parsed independently, so each column must hold JSON shaped for
            // its own playlist type.
            localPlaylist = JsonConvert.DeserializeObject<LocalPlaylistDTO>(condition.LocalSounds);
            respiscopePlaylist = JsonConvert.DeserializeObject<RespiScopePlaylistDTO>(condition.RespiScopeSounds);
        }
    }
}

/*
 * Copies a debrief note with its debrief id and time into a transfer object;
 * Mappers.ToDebriefNoteDTOMap only calls this constructor.
 */
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefNoteDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string Note { get; set; }

        public DebriefNoteDTO()
        {
        }

        public DebriefNoteDTO(DebriefNotes note)
        {
            DebriefId = note.DebriefId;
            Time = note.Time;
            Note = note.Note;
        }
    }
}

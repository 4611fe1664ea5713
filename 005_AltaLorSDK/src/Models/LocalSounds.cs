/*
 * A sound entry keyed by a Guid, with an auscultation id and a name. Description and Path are
 * declared string?, so either may be null.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class LocalSounds
    {
        public Guid SoundId { get; set; }
        public int AuscultationId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? Path { get; set; }
        
    }
}

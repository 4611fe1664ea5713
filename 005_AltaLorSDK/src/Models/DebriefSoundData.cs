/*
 * Holds the local and RespiScope sound strings in effect at one Time within a debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefSoundData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string LocalSounds { get; set; }
        public string RespiScopeSounds { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

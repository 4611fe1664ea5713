/*
 * Holds one breath data snapshot, kept as a string, taken at a given Time within a debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefBreathData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string BreathDataObject { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

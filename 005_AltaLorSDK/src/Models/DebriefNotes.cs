/*
 * Holds one note text stamped with a Time within a debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefNotes
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string Note { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

/*
 * Stores a vitals values snapshot as a string at one Time within a debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefVitalsValuesData
    {
        public Guid DebriefId { get; set; }
        public string VitalsValuesObject { get; set; }
        public double Time { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

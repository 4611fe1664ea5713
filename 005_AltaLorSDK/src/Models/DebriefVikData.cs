/*
 * Holds one VikData string stamped with a Time within a debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefVikData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string VikData { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

/*
 * Stores an investigation snapshot as a string, stamped with a Time within its debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefVitalsInvestigationsData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string InvestigationObject { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

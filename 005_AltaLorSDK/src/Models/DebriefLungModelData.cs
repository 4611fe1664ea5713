/*
 * Captures the lung model, SpontBreath and lung model info strings in effect at one Time within a
 * debrief.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefLungModelData
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string LungModelObject { get; set; }
        public string SpontBreathObject { get; set; }
        public string LungModelInfoObject { get; set; }

        public virtual Debriefs Debrief { get; set; }
    }
}

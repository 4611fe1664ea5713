/*
 * Records, for each debrief, one learner action at a given Time with a Checked flag, keyed by both
 * Guids.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DebriefLearnerActions
    {
        public Guid DebriefId { get; set; }
        public Guid LearnerActionId { get; set; }
        public double Time { get; set; }
        public bool Checked { get; set; }

        public virtual Debriefs Debrief { get; set; }
        public virtual LearnerActions LearnerAction { get; set; }
    }
}

/*
 * Description text keyed by an integer id, with the learner actions that use it gathered in a set
 * that starts empty on construction.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class LearnerActionDescriptions
    {
        public LearnerActionDescriptions()
        {
            LearnerActions = new HashSet<LearnerActions>();
        }

        public int LearnerActionDescriptionId { get; set; }
        public string Description { get; set; }

        public virtual ICollection<LearnerActions> LearnerActions { get; set; }
    }
}

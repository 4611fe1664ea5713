/*
 * Records a learner action's checked state at a given time in a debrief, copying the stored row
 * field by field.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefLearnerActionDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public Guid LearnerActionID { get; set; }
        public bool IsChecked { get; set; }

        public DebriefLearnerActionDTO()
        {
        }

        public DebriefLearnerActionDTO(DebriefLearnerActions action)
        {
            DebriefId = action.DebriefId;
            Time = action.Time;
            LearnerActionID = action.LearnerActionId;
            IsChecked = action.Checked;
        }
    }
}

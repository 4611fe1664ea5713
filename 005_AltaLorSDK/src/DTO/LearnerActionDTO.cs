/*
 * Builds the view of a learner action: its description text, note, checked flag and the connection
 * it is tied to, if any.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class LearnerActionDTO
    {
        public Guid LearnerActionID { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public bool Checked { get; set; }
        public Guid? AssociatedConnection { get; set; }

        public LearnerActionDTO()
        {
        }

        public LearnerActionDTO(LearnerActions action, Guid? associatedConnection)
        {
            LearnerActionID = action.LearnerActionId;
            // A missing description record gives a null Description instead of throwing.
            Description = action.Description?.Description;
            Note = action.Note;
            // Starts unchecked; PatientConditionDTO sets it afterwards from its checked list.
            Checked = false;
            AssociatedConnection = associatedConnection;
        }
    }
}

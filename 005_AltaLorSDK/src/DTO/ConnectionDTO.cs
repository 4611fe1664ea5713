/*
 * Flattens a stored link between two patient conditions into a transfer object, resolving its type
 * name and wrapping any learner action attached to it. PatientConditionDTO builds one for each
 * scenario connection that starts or ends at a condition.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class ConnectionDTO
    {
        public Guid? ConnectionID { get; set; }
        public string ConnectionType { get; set; }
        public Guid StartingCondition { get; set; }
        public Guid? TargetCondition { get; set; }
        public string Description { get; set; }
        public LearnerActionDTO LearnerAction { get; set; }
        public Guid? LearnerActionId { get; set; }
        public bool ImmediateTransition { get; set; }
        public int? TimerLength { get; set; }
        public bool IsDefault { get; set; }

        public ConnectionDTO()
        {
        }

        public ConnectionDTO(PatientConditionConnections connection)
        {
            ConnectionID = connection.ConnectionId;
            if (connection.ConnectionTypeNavigation != null)
            {
                ConnectionType = connection.ConnectionTypeNavigation.ConnectionType;
            }
            else
            {
                // A connection whose type record is not loaded is reported as Manual.
                ConnectionType = "Manual";
            }
            StartingCondition = connection.StartingCondition;
            TargetCondition = connection.TargetCondition;
            Description = connection.Description;
            if (connection.LearnerAction != null)
            {
                // The wrapped action records this connection's id as its associated connection,
                // and LearnerActionId repeats the action's id at the top level.
                LearnerAction = new LearnerActionDTO(connection.LearnerAction, ConnectionID.Value);
                LearnerActionId = connection.LearnerAction.LearnerActionId;
            }
            TimerLength = connection.TimerLength;
            IsDefault = connection.IsDefault;
        }
    }
}

/*
 * Builds the full view of one scenario condition. It covers the condition's own fields, its color
 * from the given palette, lung model, vitals, labs, images and both sound playlists. It also
 * gathers the scenario connections that touch the condition and its learner actions with their
 * checked state. Connections are gathered first because each learner action is then linked to the
 * outgoing connection that carries the same learner action id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class PatientConditionDTO
    {
        public Guid ConditionID { get; set; }
        public string Title { get; set; }
        public LungModelDTO LungModel { get; set; }
        public string Description { get; set; }
        public string StudentNotes { get; set; }
        public string InstructorNotes { get; set; }
        public ColorDTO Color { get; set; }
        public int TransitionTime { get; set; }
        public ScenarioPhaseDTO Phase { get; set; }
        public int OrderInPhase { get; set; }
        public VitalsParametersDTO VitalsParameters { get; set; }
        public VitalsWaveformsDTO VitalsWaveforms { get; set; }
        public VitalsLabsDTO Labs { get; set; }
        public VitalsImagesDTO Images { get; set; }
        public RespiScopePlaylistDTO RespiScopePlaylist { get; set; }
        public LocalPlaylistDTO LocalSoundsPlaylist { get; set; }
        public List<ConnectionDTO> OutgoingConnections { get; set; }
        public List<ConnectionDTO> IncomingConnections { get; set; }
        public List<LearnerActionDTO> LearnerActions { get; set; }

        /// <summary>
        /// checkedLearnerActions must not be null whenever the condition has mappings, since
        /// Contains is called on it for each action.
        /// </summary>
        public PatientConditionDTO(PatientConditions condition, Palettes currentPalette, Scenarios scenario, List<Guid> checkedLearnerActions)
        {
            ConditionID = condition.PatientConditionId;
            Title = condition.Name;
            Description = condition.Description;
            // Single throws unless exactly one palette color has the condition's color id.
            Color = new ColorDTO(currentPalette.PaletteColors.Single(x => x.ColorId == condition.Color));
            TransitionTime = condition.TransitionTime;
            StudentNotes = condition.StudentNotes;
            InstructorNotes = condition.InstructorNotes;
            LungModel = new LungModelDTO(condition.LungModel);
            Phase = new ScenarioPhaseDTO(condition.Phase);
            OrderInPhase = condition.OrderInPhase;
            VitalsParameters = new VitalsParametersDTO(condition.VitalsParameters);
            VitalsWaveforms = new VitalsWaveformsDTO(condition.VitalsWaveforms);
            Labs = new VitalsLabsDTO(condition);
            Images = new VitalsImagesDTO(condition.VitalsImages);
            // Both playlists are parsed from JSON text stored on the condition before being
            // wrapped.
            RespiScopePlaylist = new RespiScopePlaylistDTO(RespiScopeLib.Playlist.DeserializeFromJson(condition.RespiScopePlaylist));
            LocalSoundsPlaylist = new LocalPlaylistDTO(AltaLor.SDK.Sounds.LocalPlaylist.DeserializeFromJson(condition.LocalSoundsPlaylist));

            OutgoingConnections = new List<ConnectionDTO>();
            IncomingConnections = new List<ConnectionDTO>();

            // A connection that starts and ends at this condition counts only as outgoing, since
            // the else branch skips the incoming check.
            foreach (PatientConditionConnections conn in scenario.PatientConditionConnections)
            {
                if (conn.StartingCondition == condition.PatientConditionId)
                {
                    OutgoingConnections.Add(new ConnectionDTO(conn));
                }
                else if (conn.TargetCondition == condition.PatientConditionId)
                {
                    IncomingConnections.Add(new ConnectionDTO(conn));
                }
            }

            LearnerActions = new List<LearnerActionDTO>();
            foreach (LearnerActionsToConditionMappings mapping in condition.LearnerActionsToConditionMappings)
            {
                LearnerActionDTO action;
                // SingleOrDefault gives null when no outgoing connection carries this action and
                // throws if more than one does.
                var connection = OutgoingConnections.SingleOrDefault(connection => connection.LearnerActionId == mapping.LearnerActionId);

                if (connection != null)
                {
                    action = new LearnerActionDTO(mapping.LearnerAction, connection.ConnectionID.Value);
                }
                else
                {
                    action = new LearnerActionDTO(mapping.LearnerAction, null);
                }

                // Actions whose id is in checkedLearnerActions are marked checked; the list is
                // searched linearly for each action.
                if (checkedLearnerActions.Contains(action.LearnerActionID))
                {
                    action.Checked = true;
                }

                LearnerActions.Add(action);
            }
        }

        /// <summary>
        /// Used when parsing stored JSON, as DebriefConditionDTO does; leaves every list null.
        /// </summary>
        public PatientConditionDTO()
        {
        }
    }
}

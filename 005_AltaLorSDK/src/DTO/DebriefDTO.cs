/*
 * Builds the header of a recorded debrief from the entity: titles, names, simulation date and
 * patient type. It also copies the breath and lung model records attached to that debrief.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class DebriefDTO
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public string CourseName { get; set; }
        public DateTime SimDate { get; set; }
        public string LearnerName { get; set; }
        public string InstructorName { get; set; }
        public SimpleScenarioDTO Scenario { get; set; }
        public string PatientType { get; set; }
        public List<DebriefLungModelData> LungModelData { get; set; }
        public List<DebriefBreathData> BreathData { get; set; }
        public DebriefDTO(Debriefs debrief)
        {
            ID = debrief.DebriefId;
            Title = debrief.DebriefTitle;
            CourseName = debrief.CourseName;
            SimDate = debrief.DateOfSimulation;
            LearnerName = debrief.LearnerName;
            InstructorName = debrief.InstructorName;
            // Reads through the patient type navigation without a null check, so that navigation
            // must be loaded on the entity.
            PatientType = debrief.PatientTypeNavigation.Type;

            // Each collection is copied into a new list only when it is loaded; otherwise the
            // property stays null rather than empty.
            if (debrief.DebriefBreathData != null)
            {
                BreathData = debrief.DebriefBreathData.ToList();
            }
            if (debrief.DebriefLungModelData != null)
            {
                LungModelData = debrief.DebriefLungModelData.ToList();
            }
        }

        public DebriefDTO()
        {
        }
    }
}

/*
 * The root record of one recorded debrief holds its title, course, simulation date, learner and
 * instructor names, patient type and three objects kept as strings. It also owns ten collections
 * of time-stamped data rows, and each of those rows points back to it through DebriefId. The
 * constructor fills every collection with an empty HashSet, so rows can be added straight away.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class Debriefs
    {
        /// <summary>
        /// None of the row classes shown override Equals, so these sets compare rows by reference.
        /// Two rows with identical values therefore stay as separate entries.
        /// </summary>
        public Debriefs()
        {
            DebriefBreathData = new HashSet<DebriefBreathData>();
            DebriefLearnerActions = new HashSet<DebriefLearnerActions>();
            DebriefLungModelData = new HashSet<DebriefLungModelData>();
            DebriefNotes = new HashSet<DebriefNotes>();
            DebriefPatientConditions = new HashSet<DebriefPatientConditions>();
            DebriefSoundData = new HashSet<DebriefSoundData>();
            DebriefVikData = new HashSet<DebriefVikData>();
            DebriefVitalsInvestigationsData = new HashSet<DebriefVitalsInvestigationsData>();
            DebriefVitalsValuesData = new HashSet<DebriefVitalsValuesData>();
            DebriefWaveformData = new HashSet<DebriefWaveformData>();
        }

        public Guid DebriefId { get; set; }
        public string DebriefTitle { get; set; }
        public string CourseName { get; set; }
        public DateTime DateOfSimulation { get; set; }
        public string LearnerName { get; set; }
        public string InstructorName { get; set; }
        /// <summary>
        /// Integer key for the patient type; PatientTypeNavigation holds the matching PatientTypes
        /// object.
        /// </summary>
        public int PatientType { get; set; }
        /// <summary>
        /// The scenario diagram, the scenario info and the worksheet are kept as strings, not as
        /// typed objects.
        /// </summary>
        public string ScenarioDiagramObject { get; set; }
        public string ScenarioInfoObject { get; set; }
        public string WorksheetObject { get; set; }

        public virtual PatientTypes PatientTypeNavigation { get; set; }
        public virtual ICollection<DebriefBreathData> DebriefBreathData { get; set; }
        public virtual ICollection<DebriefLearnerActions> DebriefLearnerActions { get; set; }
        public virtual ICollection<DebriefLungModelData> DebriefLungModelData { get; set; }
        public virtual ICollection<DebriefNotes> DebriefNotes { get; set; }
        public virtual ICollection<DebriefPatientConditions> DebriefPatientConditions { get; set; }
        public virtual ICollection<DebriefSoundData> DebriefSoundData { get; set; }
        public virtual ICollection<DebriefVikData> DebriefVikData { get; set; }
        public virtual ICollection<DebriefVitalsInvestigationsData> DebriefVitalsInvestigationsData { get; set; }
        public virtual ICollection<DebriefVitalsValuesData> DebriefVitalsValuesData { get; set; }
        public virtual ICollection<DebriefWaveformData> DebriefWaveformData { get; set; }
    }
}

/*
 * Static helpers that turn database entities into transfer objects. Most delegate to the matching
 * DTO constructor. The debrief, live data, lung model, learner action, description and patient
 * type mappings set fields with object initializers instead, so their results can differ from the
 * constructors.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public static class Mappers
    {
        /// <summary>
        /// Returns null for a null debrief instead of throwing. Unlike the DebriefDTO constructor,
        /// it leaves BreathData and LungModelData null, so it gives only the header.
        /// PatientTypeNavigation must still be loaded.
        /// </summary>
        public static DebriefDTO ToDebriefDTOMap(Debriefs debrief)
        {
            if (debrief != null)
            {
                return new DebriefDTO
                {
                    ID = debrief.DebriefId,
                    Title = debrief.DebriefTitle,
                    CourseName = debrief.CourseName,
                    SimDate = debrief.DateOfSimulation,
                    LearnerName = debrief.LearnerName,
                    InstructorName = debrief.InstructorName,
                    PatientType = debrief.PatientTypeNavigation.Type
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the same result as the DebriefLiveDataDTO constructor; the mechanics are parsed
        /// from the stored JSON text.
        /// </summary>
        public static DebriefLiveDataDTO ToDebriefLiveDataDTO(DebriefBreathData data)
        {
            return new DebriefLiveDataDTO
            {
                DebriefId = data.DebriefId,
                Time = data.Time,
                BreathData = Newtonsoft.Json.JsonConvert.DeserializeObject<BreathByBreathDTO>(data.BreathDataObject)
            };
        }

        /// <summary>
        /// Copies the three lung model text columns unparsed, as the DebriefLungModelDTO
        /// constructor does.
        /// </summary>
        public static DebriefLungModelDTO ToDebriefLungModelDTO(DebriefLungModelData data)
        {
            return new DebriefLungModelDTO
            {
                DebriefId = data.DebriefId,
                Time = data.Time,
                LungModel = data.LungModelObject,
                SpontBreath = data.SpontBreathObject,
                LungModelInfo = data.LungModelInfoObject
            };
        }

        public static DebriefLearnerActionDTO ToDebriefLearnerActionDTO(DebriefLearnerActions action)
        {
            return new DebriefLearnerActionDTO(action);
        }

        /// <summary>
        /// Each call updates the static changeover state in DebriefWaveformDTO, so samples must be
        /// mapped in time order.
        /// </summary>
        public static DebriefWaveformDTO ToDebriefWaveformDTOMap(DebriefWaveformData data)
        {
            return new DebriefWaveformDTO(data);
        }

        /// <summary>
        /// This and the condition, VIK, vitals and sound mappings below only forward to the DTO
        /// constructors, which do any JSON parsing.
        /// </summary>
        public static DebriefNoteDTO ToDebriefNoteDTOMap(DebriefNotes data)
        {
            return new DebriefNoteDTO(data);
        }

        public static DebriefConditionDTO ToDebriefConditionDTOMap(DebriefPatientConditions data)
        {
            return new DebriefConditionDTO(data);
        }

        public static DebriefVikDataDTO ToDebriefVikDataDTOMap(DebriefVikData data)
        {
            return new DebriefVikDataDTO(data);
        }

        public static DebriefVitalsValuesDTO ToDebriefVitalsDataDTOMap(DebriefVitalsValuesData data)
        {
            return new DebriefVitalsValuesDTO(data);
        }

        public static DebriefVitalsInvestigationsDTO ToDebriefVitalsInvestigationsDTOMap(DebriefVitalsInvestigationsData data)
        {
            return new DebriefVitalsInvestigationsDTO(data);
        }

        public static DebriefSoundDataDTO ToDebriefSoundDataDTOMap(DebriefSoundData data)
        {
            return new DebriefSoundDataDTO(data);
        }

        /// <summary>
        /// Unlike the LearnerActionDTO constructor, this reads Description.Description with no null
        /// check, so the description record must be loaded. Checked stays false and
        /// AssociatedConnection stays null.
        /// </summary>
        public static LearnerActionDTO ToLearnerActionDTOMap(LearnerActions action)
        {
            return new LearnerActionDTO()
            {
                LearnerActionID = action.LearnerActionId,
                Description = action.Description.Description,
                Note = action.Note
            };
        }

        public static LearnerActionDescriptionDTO ToLearnerActionDescriptionDTOMap(LearnerActionDescriptions descript)
        {
            return new LearnerActionDescriptionDTO()
            {
                DescriptionId = descript.LearnerActionDescriptionId,
                Description = descript.Description
            };
        }

        /// <summary>
        /// Gives the same fields as the PatientTypeDTO constructor.
        /// </summary>
        public static PatientTypeDTO ToPatientTypeDTOMap(PatientTypes type)
        {
            return new PatientTypeDTO
            {
                Id = type.PatientTypeId,
                Type = type.Type,
                Range = type.Range
            };
        }
    }
}

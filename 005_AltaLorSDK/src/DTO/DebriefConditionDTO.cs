/*
 * Pairs a debrief id and time with the patient condition snapshot that was stored as JSON text.
 */
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefConditionDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public PatientConditionDTO Condition { get; set; }

        public DebriefConditionDTO()
        {
        }

        public DebriefConditionDTO(DebriefPatientConditions condition)
        {
            DebriefId = condition.DebriefId;
            Time = condition.Time;
            // Newtonsoft builds the condition through its parameterless constructor and public
            // setters.
            Condition = JsonConvert.DeserializeObject<PatientConditionDTO>(condition.PatientConditionObject);
        }
    }
}

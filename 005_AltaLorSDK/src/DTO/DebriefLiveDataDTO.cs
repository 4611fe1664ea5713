/*
 * Turns a stored debrief breath record into its time and a BreathByBreathDTO parsed from the
 * record's JSON text. Mappers.ToDebriefLiveDataDTO builds the same result with an object
 * initializer.
 */
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefLiveDataDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public BreathByBreathDTO BreathData { get; set; }

        public DebriefLiveDataDTO()
        {
        }

        public DebriefLiveDataDTO(DebriefBreathData data)
        {
            DebriefId = data.DebriefId;
            Time = data.Time;
            BreathData = JsonConvert.DeserializeObject<BreathByBreathDTO>(data.BreathDataObject);
        }
    }
}

/*
 * Turns a stored debrief vitals record into its time and a TruMonitorData object parsed from the
 * row's JSON text.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefVitalsValuesDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public TruMonitorData VitalsData { get; set; }

        public DebriefVitalsValuesDTO()
        {
        }

        public DebriefVitalsValuesDTO(DebriefVitalsValuesData data)
        {
            DebriefId = data.DebriefId;
            Time = data.Time;
            // With NullValueHandling.Ignore, JSON nulls are skipped, so those members keep
            // whatever TruMonitorData's constructor gave them.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            VitalsData = JsonConvert.DeserializeObject<TruMonitorData>(data.VitalsValuesObject, settings);
        }
    }
}

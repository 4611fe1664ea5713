/*
 * Turns a stored debrief investigations record into its time and an Investigations object. The
 * object is parsed from the row's JSON text with default Newtonsoft settings.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefVitalsInvestigationsDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public Investigations InvestigationsData { get; set; }

        public DebriefVitalsInvestigationsDTO()
        {
        }

        public DebriefVitalsInvestigationsDTO(DebriefVitalsInvestigationsData data)
        {
            DebriefId = data.DebriefId;
            Time = data.Time;
            // Unlike the vitals values mapping, no serializer settings are passed here, so JSON
            // nulls are assigned as null.
            InvestigationsData = JsonConvert.DeserializeObject<Investigations>(data.InvestigationObject);
        }
    }
}

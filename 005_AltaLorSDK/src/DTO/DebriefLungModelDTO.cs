/*
 * Copies a stored debrief lung model record. LungModel, SpontBreath and LungModelInfo stay as the
 * raw text held in the row, without parsing. Mappers.ToDebriefLungModelDTO does the same copy.
 */
using AltaLor.SDK.Models;
using System;

namespace AltaLor.SDK.DTO
{
    public class DebriefLungModelDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public string LungModel { get; set; }
        public string SpontBreath { get; set; }
        public string LungModelInfo { get; set; }

        public DebriefLungModelDTO()
        {
        }

        public DebriefLungModelDTO(DebriefLungModelData data)
        {
            DebriefId = data.DebriefId;
            Time = data.Time;
            LungModel = data.LungModelObject;
            SpontBreath = data.SpontBreathObject;
            LungModelInfo = data.LungModelInfoObject;
        }
    }
}

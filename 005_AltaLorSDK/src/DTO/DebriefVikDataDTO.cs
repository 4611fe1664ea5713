/*
 * Turns a stored debrief record into its time and a list of VIKScanData parsed from the row's JSON
 * text.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.DTO
{
    public class DebriefVikDataDTO
    {
        public Guid DebriefId { get; set; }
        public double Time { get; set; }
        public List<VIKScanData> ScanData { get; set; }

        public DebriefVikDataDTO()
        {
        }

        public DebriefVikDataDTO(DebriefVikData data)
        {
            DebriefId = data.DebriefId;
            Time = data.Time;
            // A null column yields a null list instead of being passed to the parser.
            ScanData = data.VikData == null ? null : JsonConvert.DeserializeObject<List<VIKScanData>>(data.VikData);
        }
    }
}

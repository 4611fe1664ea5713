/*
 * Carries breath-by-breath mechanics as a list of name, value and unit text entries, which
 * DebriefLiveDataDTO fills from stored JSON.
 */
using AltaLor.SDK.DataModels.ASLData;
using System.Collections.Generic;

namespace AltaLor.SDK.DTO
{
    public class BreathByBreathDTO
    {
        /// <summary>
        /// Both constructors start this as an empty list, not null.
        /// </summary>
        public List<BreathByBreathInfo> Mechanics { get; set; }

        public BreathByBreathDTO(ASLBreathByBreathData data)
        {
            Mechanics = new List<BreathByBreathInfo>();
        }

        public BreathByBreathDTO()
        {
            Mechanics = new List<BreathByBreathInfo>();
        }
    }

    public class BreathByBreathInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
    }
}

#nullable disable
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using AltaLor.SDK.Models;
using Newtonsoft.Json.Linq;

namespace AltaLor.SDK.DTO
{
    /*
     * This is the minimum data required for the scenario list
     * since it would be a waste to send everything for all the scenarios
     */
    public class SimpleScenarioDTO
    {
        public Guid ScenarioID { get; set; }
        public string Name { get; set; }
        public DateTime? DateModiified { get; set; }
        public DateTime? LastAccess { get; set; }
        public bool IsTemp { get; set; }
        public bool AltaLorCreated { get; set; }

        /// <summary>
        /// Copies straight from the stored scenario; a null scenario throws.
        /// </summary>
        public SimpleScenarioDTO(Scenarios scenario)
        {
            this.ScenarioID = scenario.ScenarioId;
            this.Name = scenario.ScenarioTitle;
            this.IsTemp = scenario.IsTemp;
            this.DateModiified = scenario.DateModified;
            this.LastAccess = scenario.LastAccess;
            this.AltaLorCreated = scenario.AltaLorCreated;
        }
        public SimpleScenarioDTO() { }

    }

}

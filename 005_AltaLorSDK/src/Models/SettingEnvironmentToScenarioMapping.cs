/*
 * Joins a setting environment to a ScenarioInformation object by id, with a checked flag and a
 * note; the ids and the linked objects are separate properties and are set independently.
 */
using System;

namespace AltaLor.SDK.Models
{
    public partial class SettingEnvironmentToScenarioMapping
    {
        public Guid SettingEnvironmentId { get; set; }
        public Guid ScenarioInfoId { get; set; }
        public bool Checked { get; set; }
        public string Note { get; set; }

        public virtual ScenarioInformation ScenarioInfo { get; set; }
        public virtual SettingEnvironment SettingEnvironment { get; set; }
    }
}

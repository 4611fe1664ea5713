/*
 * Describes one setting environment by id, text, note and default flag, and collects its mapping
 * rows to scenario information in a set that starts empty.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public partial class SettingEnvironment
    {
        public SettingEnvironment()
        {
            SettingEnvironmentToScenarioMapping = new HashSet<SettingEnvironmentToScenarioMapping>();
        }

        public Guid SettingId { get; set; }
        public string SettingEnvironment1 { get; set; }
        public string Note { get; set; }
        public bool IsDefault { get; set; }

        public virtual ICollection<SettingEnvironmentToScenarioMapping> SettingEnvironmentToScenarioMapping { get; set; }
    }
}

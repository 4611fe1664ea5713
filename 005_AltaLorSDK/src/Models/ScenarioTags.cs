/*
 * Links one scenario to one tag by holding both ids plus the matching Scenarios and Tags objects.
 */
using System;

namespace AltaLor.SDK.Models
{
    public partial class ScenarioTags
    {
        public Guid TagId { get; set; }
        public Guid ScenarioId { get; set; }

        public virtual Scenarios Scenario { get; set; }
        public virtual Tags Tag { get; set; }
    }
}

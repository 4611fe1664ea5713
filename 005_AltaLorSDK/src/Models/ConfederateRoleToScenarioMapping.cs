/*
 * Pairs a confederate role with a scenario information record by Guid keys, and adds a free-text
 * Value and a Checked flag for that pairing.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class ConfederateRoleToScenarioMapping
    {
        public Guid ScenarioInfoId { get; set; }
        public Guid ConfederateRoleId { get; set; }
        public string Value { get; set; }
        public bool Checked { get; set; }

        public virtual ConfederateRoles ConfederateRole { get; set; }
        public virtual ScenarioInformation ScenarioInfo { get; set; }
    }
}

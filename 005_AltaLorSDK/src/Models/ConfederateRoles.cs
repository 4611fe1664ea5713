/*
 * Describes a confederate role with its text, a note, a default marker and an optional default
 * order, and lists the scenario mappings that use the role.
 */
using System;
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class ConfederateRoles
    {
        public ConfederateRoles()
        {
            // The mapping set starts empty, so callers can add to it at once without a null check.
            ConfederateRoleToScenarioMapping = new HashSet<ConfederateRoleToScenarioMapping>();
        }

        public Guid ConfederateRoleId { get; set; }
        public string Role { get; set; }
        public string Note { get; set; }
        public bool IsDefault { get; set; }
        public int? DefaultOrder { get; set; }

        public virtual ICollection<ConfederateRoleToScenarioMapping> ConfederateRoleToScenarioMapping { get; set; }
    }
}

using System.Linq;
using AltaLor.SDK.Models;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        /// <summary>
        /// SingleOrDefault returns null when no mapping has this role and throws if two mappings
        /// share it, so roles must be unique in the list.
        /// </summary>
        public LearnerRolesToScenarioMapping GetLearnerRolesToScenarioMapping(string role)
        {
            var learnerRole = _scenarioControl.CurrentScenarioInformation.LearnerRolesToScenarioMapping.SingleOrDefault(x => x.LearnerRole.Role == role);
            return learnerRole;
        }

        /// <summary>
        /// Returns null for an unknown role; duplicate roles make SingleOrDefault throw.
        /// </summary>
        public ConfederateRoleToScenarioMapping GetConfederateRoleToScenarioMapping(string role)
        {
            var learnerRole = _scenarioControl.CurrentScenarioInformation.ConfederateRoleToScenarioMapping.SingleOrDefault(x => x.ConfederateRole.Role == role);
            return learnerRole;
        }
    }
}

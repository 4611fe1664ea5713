using System;
using System.Collections.Generic;
using System.Linq;


namespace AltaLor.SDK.API
{
    /// <summary>
    /// This class is used to finish building the reaming parts of the scenario info data class. Once the scenario is built up from the manifest. 
    /// </summary>
    public class ScenarioInfoFillOut
    {
        /// <summary>
        /// Guid lists and equipment flags that complete a scenario after it is built from the
        /// manifest. The lists are not created here and stay null until set.
        /// </summary>
        public Guid ScenarioInfoId { get; set; }
        public List<Guid> DefaultSettingEnvironmentsId { get; set; }
        public List<Guid> DefaultLearnerRolesId { get; set; }
        public List<Guid> DefaultConfederateRolesId { get; set; }
        public bool BagValveMask { get; set; }
        public bool IntubationKit { get; set; }
        public bool PEPDevice { get; set; }
        public bool CrashCart { get; set; }
        public string? OtherAdditionalEquipment { get; set; }

    }
}

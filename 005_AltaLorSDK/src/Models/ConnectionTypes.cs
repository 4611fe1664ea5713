/*
 * Names a connection type by an integer id and collects the patient condition connections of that
 * type, in a set that starts empty on construction.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.Models
{
    public class ConnectionTypes
    {
        public ConnectionTypes()
        {
            PatientConditionConnections = new HashSet<PatientConditionConnections>();
        }

        public int ConnectionTypeId { get; set; }
        public string ConnectionType { get; set; }

        public virtual ICollection<PatientConditionConnections> PatientConditionConnections { get; set; }
    }
}

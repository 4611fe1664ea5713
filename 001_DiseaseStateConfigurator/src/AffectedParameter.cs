/*
 * Entity row linking a Variable to a State through VariableID and StateID, holding mild, moderate
 * and severe values as strings for that pairing.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiseaseStateConfigurator
{
public partial class AffectedParameter
{
    public long AffectedParameterID { get; set; }
    public string MildValue { get; set; }
    public string ModerateValue { get; set; }
    public string SevereValue { get; set; }
    public long VariableID { get; set; }
    public long StateID { get; set; }
    public virtual Variable Variable { get; set; }
    public virtual State State { get; set; }
}
}

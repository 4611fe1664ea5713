/*
 * Entity for a variable that belongs to a module through ModuleID, with the AffectedParameters
 * that tie it to states, which start as an empty collection.
 */
using System.Windows;
using System.Windows.Controls;


namespace DiseaseStateConfigurator
{
using System.Collections.ObjectModel;

public partial class Variable
{
    public Variable()
    {
        this.AffectedParameters = new ObservableCollection<AffectedParameter>();
    }

    public long VariableID { get; set; }
    public string Name { get; set; }
    public long ModuleID { get; set; }

    public virtual ObservableCollection<AffectedParameter> AffectedParameters { get; set; }
    public virtual Module Module { get; set; }
}
}

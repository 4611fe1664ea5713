/*
 * Entity for a module, holding its ID, its name and the Variables that belong to it, which start
 * as an empty ObservableCollection.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiseaseStateConfigurator
{
using System.Collections.ObjectModel;

public partial class Module
{

    public Module()
    {
        this.Variables = new ObservableCollection<Variable>();

    }

    public long ModuleID { get; set; }
    public string Name { get; set; }

    public virtual ObservableCollection<Variable> Variables { get; set; }
}
}

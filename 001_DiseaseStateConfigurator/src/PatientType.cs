/*
 * Entity for a patient type with its name, NormalVR3 and image strings, and its States; a nonzero
 * Immutable makes the view model's remove helpers leave it alone.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiseaseStateConfigurator
{
using System.Collections.ObjectModel;

public partial class PatientType
{
    public PatientType()
    {
        this.States = new ObservableCollection<State>();

    }

    public long PatientTypeID { get; set; }
    public string Name { get; set; }
    public string NormalVR3 { get; set; }
    public string ImageSource { get; set; }
    public short Immutable { get; set; }
    public virtual ObservableCollection<State> States { get; set; }
    }
}

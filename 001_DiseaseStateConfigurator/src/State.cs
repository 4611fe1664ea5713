/*
 * Entity for one state of a patient type, linked by PatientTypeID. It carries an image string, an
 * Immutable flag the remove helpers respect, and its AffectedParameters, which start empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiseaseStateConfigurator
{
using System.Collections.ObjectModel;

public partial class State
{

    public State()
    {
        this.AffectedParameters = new ObservableCollection<AffectedParameter>();
    }

    public long StateID { get; set; }
    public string Name { get; set; }
    public string ImageSource { get; set; }
    public long PatientTypeID { get; set; }
    public short Immutable { get; set; }

    public virtual PatientType PatientType { get; set; }
    public virtual ObservableCollection<AffectedParameter> AffectedParameters { get; set; }
}
}

using System.Collections.Generic;

using static AltaLor.SDK.FunctionClasses.ASLControl;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
//all the pulsed items for vent
public class VentPatientMechanics
{
    /// <summary>
    /// Created empty so callers can add items without a null check.
    /// </summary>
    public List<VentMechanicItem> patientMechanics { get; set; }
    /// <summary>
    /// Held as a double, while each item keeps its own timestamp as a string.
    /// </summary>
    public double PulseTimeStamp { get; set; }
    public AslStateEnum state { get; set; }
    public AslRunMode mode { get; set; }
    public VentPatientMechanics()
    {
        patientMechanics = new List<VentMechanicItem>();
    }
}

/// <summary>
/// This class is used to provide only the alarm parameters to update.
/// </summary>
public class VentPatientMechanicsAlarmParamters
{
    public string id { get; set; }
    public string name { get; set; }
    public string units { get; set; }
    public int min { get; set; }
    public int max { get; set; }
    public int defaultmin { get; set; }
    public int defaultmax { get; set; }
    /// <summary>
    /// This is used to set all the available ventilators we wish this patientMechanic to be available on by list their names.
    /// </summary>
    public List<string> allowedVentModes { get; set; }
}

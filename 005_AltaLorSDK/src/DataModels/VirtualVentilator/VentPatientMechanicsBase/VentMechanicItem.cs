/*
 * Holds one ventilator mechanic value as strings, taking id, name, pulse id and units from a
 * metadata object and the value and timestamp from the caller.
 */
using System;


namespace AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;

public class VentMechanicItem
{
    public string id;
    public string name;
    public string _pulseId;
    public string units;
    public string _value;
    protected string _pulseTimestamp;
    /// <summary>
    /// A null metadata argument throws on the first read.
    /// </summary>
    public VentMechanicItem(VentMechanicItemMetadata metaData_in, String value_in, String pulseTimeStamp_in)
    {
        id = metaData_in.Id;
        name = metaData_in.Name;
        _pulseId = metaData_in.PulseId;
        units = metaData_in.Units;
        _value = value_in;
        _pulseTimestamp = pulseTimeStamp_in;
    }
    //value: value as a string
    //Units: resipro code for units.
    public string value
    {
        get { return _value; }
    }
    public string pulseTimestamp
    {
        get { return _pulseTimestamp; }
    }
    /// <summary>
    /// The constructor does not set these limits, so they start at 0.
    /// </summary>
    public int min { get; set; }
    public int max { get; set; }
    public int defaultmin { get; set; }
    public int defaultmax { get; set; }
}

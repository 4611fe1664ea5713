/*
 * Loosely typed payload for a data-received event. Most members are object or string so one class
 * can carry many kinds of message, and nothing here ties a MethodName or CallType to the members a
 * sender fills. The nullable time, saved flag and scenario id let a sender leave them unset,
 * distinct from a default value.
 */
using System;

namespace AltaLor.SDK.Scenario;

/// <summary>
/// Arguments for the data received event
/// </summary>
public class SDKDataReceivedEventArgs
{

    /// <summary>
    /// Holds the received Data
    /// </summary>
    public Object Data { get; set; }
    
    public Object Data2 { get; set; }
    
    public string CallType { get; set; }
    
    /// <summary>
    /// Holds the method name
    /// </summary>
    public string MethodName { get; set; }
    
    public Object Pallette { get; set; }

    public Object WorkSheets { get; set; }

    public Object CheckedLearnerActions { get; set; }

    public DateTime? UpdatedTime { get; set; }

    public bool? IsSaved { get; set; }

    public Guid? ScenarioId { get; set; }

    public object CurrentCondition { get; set; }

    public string TargetPmIpAddress { get; set; }

    public string TargetPmPortNumber { get; set; }

    public string ServerIP { get; set; }

    public string TruMonitorPort { get; set; }

    public string VolumeConversionSetting { get; set; }

    public object Patient { get; set; }
    public object Info { get; set; }
}

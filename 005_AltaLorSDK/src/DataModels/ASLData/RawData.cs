/*
 * Holds one raw sample. ASLRawData fills most values from one array row, but it does not set flow,
 * chest compression, change-over or the CPR display fields.
 */
using AltaLor.SDK.PipeLines;
using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.ASLData;

public class RawData
{
    /// <summary>
    /// Neither this list nor the config is created in the constructor, so both are null until
    /// assigned.
    /// </summary>
    public List<VarsForAnalysis> VarsForAnalysis;
    public ChestCompressionConfig chestCompressionConfig;
    public double Time { get; set; }
    public double AirwayPressure { get; set; } //cm H20
    public double MusclePressure { get; set; }
    public double TrachealPressure { get; set; }
    public double Chamber1Volume { get; set; }
    public double Chamber2Volume { get; set; }
    public double TotalVolume { get; set; }
    public double Chamber1Pressure { get; set; }
    public double Chamber2Pressure { get; set; }
    public double Flow { get; set; }
    public double BreathFileNumber { get; set; }
    public double TidalVolume { get; set; }
    public double Aux1 { get; set; }
    public double Aux2 { get; set; }
    public double OxygenSensor { get; set; }
    public double BaseLine { get; set; }
    public double ChestCompression { get; set; }
    public float DisplayAvgCPRDepth { get; set; }
    public int DisplayAvgCPRFrequency { get; set; }
    public int ChangeOver { get; set; }

    /// <summary>
    /// EmptyConstructor
    /// </summary>
    public RawData()
    {
    }

    /// <summary>
    /// Writes ten values separated by tabs, with no trailing tab: time, total volume, chamber 1 and
    /// 2 volume, muscle pressure, airway pressure, chamber 1 and 2 pressure, tracheal pressure and
    /// flow. Each value uses double.ToString(), so the decimal separator follows the current
    /// culture.
    /// </summary>
    public override string ToString()
    {
        string data = "";
        data += Time.ToString();
        data += "\t";
        data += TotalVolume.ToString();
        data += "\t";
        data += Chamber1Volume.ToString();
        data += "\t";
        data += Chamber2Volume.ToString();
        data += "\t";
        data += MusclePressure.ToString();
        data += "\t";
        data += AirwayPressure.ToString();
        data += "\t";
        data += Chamber1Pressure.ToString();
        data += "\t";
        data += Chamber2Pressure.ToString();
        data += "\t";
        data += TrachealPressure.ToString();
        data += "\t";
        data += Flow.ToString();
        return data;
    }
}

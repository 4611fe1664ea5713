/*
 * Holds one processed sample: time, breath number, volumes, flows and pressures for each chamber
 * and the vent, plus chest compression and the averaged CPR depth and rate for display.
 */
namespace AltaLor.SDK.DataModels.ASLData;
public class ProcessedData
{
    public ChestCompressionConfig chestCompressionConfig;
    public double BreathFileNumber { get; set; }
    public double Time { get; set; }
    public double VolumeCompInFRC { get; set; }
    public double AirwayPressure { get; set; }
    public double MusclePressure { get; set; }
    public double TotalVolume { get; set; }
    public double TidalVolume { get; set; }
    public double TotalFlow { get; set; }
    public double Chamber1Pressure { get; set; }
    public double Chamber2Pressure { get; set; }
    public double Chamber1Volume { get; set; }
    public double Chamber2Volume { get; set; }
    public double Chamber1Flow { get; set; }
    public double Chamber2Flow { get; set; }
    public double VentVolume { get; set; }
    public double VentFlow { get; set; }
    public double VentPressure { get; set; }
    public double ChestCompression { get; set; }
    public int ChangeOver { get; set; }
    public float DisplayAvgCPRDepth { get; set; }
    public int DisplayAvgCPRFrequency { get; set; }
    /// <summary>
    /// Each instance gets its own ChestCompressionConfig with default limits, so the field is not
    /// null after construction; ProcessedChartData later shares this object.
    /// </summary>
    public ProcessedData()
    {
        chestCompressionConfig = new ChestCompressionConfig();
    }
}

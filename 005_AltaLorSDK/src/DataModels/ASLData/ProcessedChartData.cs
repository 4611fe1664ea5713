/*
 * Holds one sample for charting, copied field by field from a ProcessedData.
 */
namespace AltaLor.SDK.DataModels.ASLData;
public class ProcessedChartData
{
    public ChestCompressionConfig chestCompressionConfig;
    public double X { get; set; }
    public double Time { get; set; }
    public double AirwayPressure { get; set; }
    public double MusclePressure { get; set; }
    public double TrachealPressure { get; set; }
    public double Chamber1Volume { get; set; }
    public double Chamber2Volume { get; set; }
    public double TotalVolume { get; set; }
    public double TidalVolume { get; set; }
    public double Chamber1Pressure { get; set; }
    public double Chamber2Pressure { get; set; }
    public double Flow { get; set; }
    public double ChestCompression { get; set; }
    public int ChangeOver { get; set; }
    public float DisplayAvgCPRDepth { get; set; }
    public int DisplayAvgCPRFrequency { get; set; }

    public ProcessedChartData()
    {
        // Only this constructor creates a fresh config, with its default depth limits.
        chestCompressionConfig = new ChestCompressionConfig();
    }

    /// <summary>
    /// Takes Flow from TotalFlow; X and TrachealPressure are not copied and stay 0.
    /// </summary>
    public ProcessedChartData(ProcessedData dataIn)
    {
        Time = dataIn.Time;

        TotalVolume = dataIn.TotalVolume;
        TidalVolume = dataIn.TidalVolume;
        Chamber1Volume = dataIn.Chamber1Volume;
        Chamber2Volume = dataIn.Chamber2Volume;
        AirwayPressure = dataIn.AirwayPressure;
        Chamber1Pressure = dataIn.Chamber1Pressure;
        Chamber2Pressure = dataIn.Chamber2Pressure;
        MusclePressure = dataIn.MusclePressure;
        Flow = dataIn.TotalFlow;
        ChestCompression = dataIn.ChestCompression;
        // Assigns the same config object rather than a copy, so a change made through either
        // sample shows in both.
        chestCompressionConfig = dataIn.chestCompressionConfig;
        ChangeOver = dataIn.ChangeOver;
        DisplayAvgCPRDepth = dataIn.DisplayAvgCPRDepth;
        DisplayAvgCPRFrequency = dataIn.DisplayAvgCPRFrequency;
    }
}

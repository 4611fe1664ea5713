
/*
 * One sample of airway pressure, flow, tidal volume and total volume; pressure is a float and the
 * other values are doubles.
 */
namespace AltaLor.SDK.Analysis;
public class LiveDataSet
{
    public float AirwayPressure { get; set; }
    public double Flow { get; set; }
    public double TidalVolume { get; set; }
    public double TotalVolume { get; set; }
}

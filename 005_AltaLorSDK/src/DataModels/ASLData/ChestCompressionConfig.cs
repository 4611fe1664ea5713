/*
 * Compression limits with defaults: depth 51 to 63, UnitInches true and UnitCm false. Rate limits
 * start at 0 and HideOnMonitor starts false.
 */
namespace AltaLor.SDK.DataModels.ASLData;
public class ChestCompressionConfig
{
    public double RateMin;
    public double RateMax;
    public bool HideOnMonitor;
    public double DepthMin = 51.0;
    public double DepthMax = 63.0;
    public bool UnitInches = true;
    public bool UnitCm = false;

    public ChestCompressionConfig()
    {
    }
}

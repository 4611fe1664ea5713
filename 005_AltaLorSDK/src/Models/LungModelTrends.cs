/*
 * A trend definition for one module parameter: an integer trend type, a TrendTime string, start
 * and end values, and a SlopeOrRatio.
 */
namespace AltaLor.SDK.Models
{
    public class LungModelTrends
    {
        public int LungModelId { get; set; }
        public string Module { get; set; }
        public string ParameterName { get; set; }
        public int TrendType { get; set; }
        public string TrendTime { get; set; }
        public double TrendStartValue { get; set; }
        public double TrendEndValue { get; set; }
        public double SlopeOrRatio { get; set; }
    }
}

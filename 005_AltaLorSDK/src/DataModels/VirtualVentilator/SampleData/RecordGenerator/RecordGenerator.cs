/*
 * Names two CSV files for live virtual-ventilator data, a source and a pre-helper, as fixed static
 * strings. Also defines ExcelHelper, a row of seven doubles from timestamp through inspiratory
 * flow, each starting at 0.
 */
namespace AltaLor.SDK.DataModels.VirtualVentilator.SampleData.RecordGenerator
{
    public static class DataExtractionSpot
    {
        public readonly static string Source = "VirtualVent_LiveData_Source.csv";
        public readonly static string PreHelper = "VirtualVent_LiveData_PreHelper.csv";
    }

    public class ExcelHelper
    {
        public double timestamp { get; set; }
        public double tidalVolume { get; set; }
        public double respirationRate { get; set; }
        public double meanAirwayPressure { get; set; }
        public double airwayPressure { get; set; }
        public double lungVolume { get; set; }
        public double inspiratoryFlow { get; set; }


        public ExcelHelper()
        {
        }
    }
}

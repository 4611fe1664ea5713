using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.ASLData
{
    /// <summary>
    /// This is used for current breath and not stored.
    /// </summary>
    public class ASLProcessedChartData
    {
        /// <summary>
        /// Starts empty; items are added one sample at a time.
        /// </summary>
        public List<ProcessedChartData> ChartData { get; set; }


        public ASLProcessedChartData()
        {
            ChartData = new List<ProcessedChartData>();
        }


    }
}

/*
 * Builds paired time and total volume lists for a chart, either from one span of processed samples
 * or from a whole list of raw samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.SDK.DataModels.ASLData
{
    public class LastBreathChartData
    {
        public List <double> Time { get; set; }
        public List<double> TotalVolume { get; set; }

        public LastBreathChartData(ASLProcessedData dataIn, ASLBreathIndices indices)
        {
            // If either index list is empty, Time and TotalVolume stay null.
            if (indices.StartInsp.Any() && indices.EndExp.Any())
            {
                try
                {
                    Time = new List<double>();
                    TotalVolume = new List<double>();
                    // Copies from the first StartInsp up to but not including the first EndExp.
                    // StartInsp [10] and EndExp [25] give samples 10 to 24, fifteen points; if the
                    // start is not below the end, the lists stay empty.
                    for (int i = indices.StartInsp.First(); i < indices.EndExp.First(); i++)
                    {
                        Time.Add(dataIn.Data[i].Time);
                        TotalVolume.Add(dataIn.Data[i].TotalVolume);
                    }
                }
                    catch (Exception ex)
            {
                    // An index past the sample count lands here, and the points added before it
                    // are kept.
                    Console.WriteLine("Error creating last breath chart data! dataIn length: " + dataIn.Data.Count().ToString() + ex.ToString());
                }
            }
        }

        public LastBreathChartData()
        {

        }


        public LastBreathChartData(List<RawData> dataIn)
        {
            Time = new List<double>();
            TotalVolume = new List<double>();
            for (int i = 0; i < dataIn.Count; i++)
            {
                Time.Add(dataIn[i].Time);
                TotalVolume.Add(dataIn[i].TotalVolume);
            }
        }
    }
}

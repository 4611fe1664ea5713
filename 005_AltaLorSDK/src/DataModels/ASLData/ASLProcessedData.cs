/*
 * Wraps a list of ProcessedData samples.
 */
using System.Collections.Generic;

namespace AltaLor.SDK.DataModels.ASLData
{
    public class ASLProcessedData
    {
        public List<ProcessedData> Data { get; set; }

        public ASLProcessedData()
        {
            Data = new List<ProcessedData>();
        }

        /// <summary>
        /// Copies into a new list, so later adds or removes on dataIn do not change Data; the
        /// samples themselves are shared.
        /// </summary>
        public ASLProcessedData(List<ProcessedData> dataIn)
        {
            Data = new List<ProcessedData>(dataIn);
        }
    }
}

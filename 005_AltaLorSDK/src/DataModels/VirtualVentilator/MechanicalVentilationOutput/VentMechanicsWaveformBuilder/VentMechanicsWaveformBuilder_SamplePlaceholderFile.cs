/*
 * Collects airway pressure, lung volume and flow from each sample into a ProcessedChartData record
 * tagged with a wrapping X index. The records are sent in batches of five as JSON through
 * WaveformReady. SetWaveformDurationAndFrequency sets xmax before data arrives, and ReceiveNewData
 * then feeds PickChartDetails once per sample.
 */
using System;
using System.Collections.Generic;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using Newtonsoft.Json;

namespace AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput.VentMechanicsWaveformBuilder
{
    public class VentMechanicsWaveformBuilder_SamplePlaceholderFile : IVentMechanicsWaveformBuilder
    {
        private int xmax;
        private int fixedLength = 5; // To generate 5 seconds length Json files
        private int counter = 0;
        private int x = 0;
        private List<ProcessedChartData> pcList = new List<ProcessedChartData>();

        public event EventHandler<WaveformReadyEventArgs> WaveformReady;

        /// <summary>
        /// Example: 20 seconds at 50 points per second gives xmax 1000, so X runs from 0 to 999 and
        /// then starts over. If this method is never called, xmax stays 0 and every record gets X
        /// 0.
        /// </summary>
        public void SetWaveformDurationAndFrequency(int waveformDuration,
            int dataPointFrequency)
        {
            xmax = waveformDuration * dataPointFrequency;
        }

        public void ReceiveNewData(List<VentMechanicItem> data, double pulseTimeStamp)
        {
            PickChartDetails(data, pulseTimeStamp);
        }

        public void PickChartDetails(List<VentMechanicItem> data, double pulseTimeStamp)
        {
            ProcessedChartData pcDetails = new ProcessedChartData();
            for (int i = 0; i < data.Count; i++)
            {

                // TidalVolume and TotalVolume both take the totalLungVolume value. Fields whose
                // ids are not found keep whatever the new object set them to.
                if (data[i].id == "totalLungVolume")
                {
                    pcDetails.TidalVolume = Convert.ToDouble(data[i].value);
                    pcDetails.TotalVolume = Convert.ToDouble(data[i].value);
                }

                if (data[i].id == "airwayPressure")
                {
                    pcDetails.AirwayPressure = Convert.ToDouble(data[i].value);
                }

                if (data[i].id == "inspiratoryFlow")
                {
                    pcDetails.Flow = Convert.ToDouble(data[i].value);
                }

            }
            pcDetails.Time = pulseTimeStamp;
            // Post-increment gives the record the old x; x then wraps to 0 once it reaches xmax.
            pcDetails.X = x++;
            if (x >= xmax)
            {
                x = 0;
            }
            pcList.Add(pcDetails);
            counter++;
            if (counter >= fixedLength)
            {
                counter = 0;
                // Serialization or subscriber exceptions are dropped, and the batch is cleared
                // anyway.
                try
                {
                    BuildEventArgsAndTriggerEvent(JsonConvert.SerializeObject(pcList));
                }
                catch (Exception)
                {
                }
                //Reset Everything
                pcList.Clear();
            }
        }

        /// <summary>
        /// Restarts the X index but leaves the pending batch as it is.
        /// </summary>
        public void NewClientConnected(string clientId)
        {
            x = 0;
        }

        /// <summary>
        /// counter is not reset. The next send happens when counter reaches five, which may come
        /// after fewer than five new samples.
        /// </summary>
        public void ResetXvalue()
        {
            x = 0;
            pcList.Clear();
        }

        private void BuildEventArgsAndTriggerEvent(string dataString)
        {
            WaveformReadyEventArgs eventArgs = new WaveformReadyEventArgs();
            eventArgs.WaveformJson = dataString;
            OnWaveformReady(eventArgs);
        }

        protected virtual void OnWaveformReady(WaveformReadyEventArgs e)
        {
            WaveformReady?.Invoke(this, e);
        }
    }
}

/*
 * Turns a stream of ventilator samples into pressure-volume and volume-flow loop points and
 * publishes them in batches as JSON. BuildPressureVolumeLoopData is called once per sample. It
 * waits for the first exhale state. After that it passes each inhale sample, and each exhale
 * sample that follows an inhale, to CreateBuffer. CreateBuffer appends the points to loopsList;
 * once the counter x reaches xmax it serializes the list, raises LoopsReady and starts a new
 * batch. The flags, counter and list are instance state kept between calls, with no locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using Newtonsoft.Json;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using static AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase.VentMechanicItem;

namespace AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput
{
        /// <summary>
        /// Carries one serialized batch: the JSON of loopsList at the moment it was sent.
        /// </summary>
        public class LoopsReadyEventArgs : EventArgs
    {
        public string LoopsJson { get; set; }
    }

    public class PVpoint
    {
        public double pressure;
        public double volume;
    }

    public class VFpoint
    {
        public double volume;
        public double flow;
    }

    public class PFpoint
    {
        public double pressure;
        public double flow;
    }

    /// <summary>
    /// In the shown code each instance holds one point only, so either pVpoint or vFpoint is filled
    /// and the other stays null, which Json.NET writes as null by default. X is the running sample
    /// count from CreateBuffer, and time is the pulse timestamp.
    /// </summary>
    public class LoopData
    {
        public int X;
        public double time;
        public List<PVpoint> pVpoint;
        public List<VFpoint> vFpoint;
    }

    public class VentLoopsBuilder
    {
        private int x = 0;  //Counter for files to set X value for the ChartsJS x parameter
        private int xmax = 35;  //To generate 5 seconds length Json files
        private bool firstExhale = false; //To indicate the first Exhale, we need to find and start File from that
        private bool inhalation = false; //To indicate the first Inhale after First Exhale, we need to capture both exhalation and inhalation in a files
        private bool exhalation = false;  //To indictae the second Exhale we need to stop at this point
        private bool stopBuffer = false; //Just to control ending of each file

        /// <summary>
        /// Holds a PV entry and then a VF entry for each sample, until the batch is sent and
        /// cleared.
        /// </summary>
        public List<LoopData> loopsList = new List<LoopData>();
        /// <summary>
        /// Compared against the breathState value; a state that is in neither list is never
        /// buffered.
        /// </summary>
        public List<string> Inhalation = new List<string> { "PatientInitiatedInhale", "EquipmentInitiatedInhale"};
        public List<string> Exhalation = new List<string> { "PatientInitiatedExhale", "EquipmentInitiatedExhale"};

        public event EventHandler<LoopsReadyEventArgs> LoopsReady;

        public void BuildPressureVolumeLoopData(List<VentMechanicItem> data, double pulseTimeStamp, List<VentMechanicItem> patientMechanics)
        {
            // SingleOrDefault throws if there is more than one "breathState" item, and reading
            // .value throws NullReferenceException if there is none.
            string breathingState = patientMechanics.SingleOrDefault(x => x.id == "breathState").value;

            // firstExhale is cleared only by ResetParametersForLoops, so after the first exhale
            // this gate stays open across batches.
            if (!firstExhale)
            {
                if (Exhalation.Contains(breathingState))
                {
                    firstExhale = true;
                }
            }

            if (firstExhale == true)
            {
                // Every inhale sample is buffered, and setting inhalation lets the following
                // exhale samples through as well.
                if (Inhalation.Contains(breathingState))
                {
                    CreateBuffer(data, pulseTimeStamp);
                    inhalation = true;
                    
                }
            }

            // Example: the states exhale, inhale, inhale, exhale buffer the last three samples,
            // because the first one only opens the gate. After a batch is sent, inhalation is
            // false again, so exhale samples are skipped until the next inhale.
            if (inhalation == true)
            {
                if (Exhalation.Contains(breathingState))
                {
                    CreateBuffer(data, pulseTimeStamp);
                    exhalation = true;
                    
                }
            }
        }

        /// <summary>
        /// Parses one sample into a PV entry and a VF entry that share the same X and time.
        /// </summary>
        public void CreateBuffer(List<VentMechanicItem> data, double pulseTimeStamp)
        {
            LoopData pvPlotProperties = new LoopData();
            LoopData vfPlotProperties = new LoopData();
            pvPlotProperties.pVpoint = new List<PVpoint>();
            vfPlotProperties.vFpoint = new List<VFpoint>();

            // Predefining so that we can check if one of those properties is not received from API
            double pressure = 9999;
            double volume = 9999;
            double flow = 9999;

            for (int i = 0; i < data.Count; i++)
            {
                if (data[i].id == "airwayPressure")
                {
                    pressure = Convert.ToDouble(data[i].value);
                }

                if (data[i].id == "totalLungVolume")
                {
                    volume = Convert.ToDouble(data[i].value);
                }

                if (data[i].id == "inspiratoryFlow")
                {
                    flow = Convert.ToDouble(data[i].value);
                }
            }

            // A real reading of exactly 9999 is treated as missing. If any value is missing, x
            // stays unchanged and both entries keep empty point lists, with X 0 and time 0.
            if (pressure != 9999 && volume != 9999 && flow != 9999) // Only when received all these three properties then input values and increase counter
            {

                pvPlotProperties.pVpoint.Add(new PVpoint { pressure = pressure, volume = volume });
                vfPlotProperties.vFpoint.Add(new VFpoint { volume = volume, flow = flow });

                pvPlotProperties.time = pulseTimeStamp;
                vfPlotProperties.time = pulseTimeStamp;

                x++;

                pvPlotProperties.X = x;
                vfPlotProperties.X = x;
            }
                
            // Example: with xmax 35 and every sample complete, samples 1 to 34 are added as 68
            // entries. The 35th sample only triggers the send and is not added to the list.
            if (x >= xmax)
            {
                // Serialization or subscriber exceptions are caught and dropped, so the reset
                // below still runs and that batch is lost.
                try
                {
                    BuildEventArgsAndTriggerEvent(JsonConvert.SerializeObject(loopsList));
                }
                
                catch (Exception)
                {
                }
                
                //Reset Everything
                x = 0;              
                inhalation = false;
                
                loopsList.Clear();
                
            }
            
            else
            {
                // Also reached for incomplete samples, which are added with empty point lists.
                loopsList.Add(pvPlotProperties);
                loopsList.Add(vfPlotProperties);
            }

        }

        /// <summary>
        /// Unlike the reset after a batch, this also clears firstExhale, so buffering waits for a
        /// fresh exhale before it resumes.
        /// </summary>
        public void ResetParametersForLoops()
        {
                x = 0;              
                firstExhale = false;
                inhalation = false;
                loopsList.Clear();
        }

        private void BuildEventArgsAndTriggerEvent(string dataString)
        {
            LoopsReadyEventArgs eventArgs = new LoopsReadyEventArgs();
            eventArgs.LoopsJson = dataString;
            OnVentLoopsReady(eventArgs);
        }

        /// <summary>
        /// Invoke runs the handlers synchronously on the calling thread; with no subscribers the
        /// batch is simply discarded.
        /// </summary>
        protected virtual void OnVentLoopsReady(LoopsReadyEventArgs e)
        {
            LoopsReady?.Invoke(this, e);
        }

    }
}

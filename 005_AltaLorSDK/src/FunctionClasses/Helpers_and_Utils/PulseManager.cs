/*
 * Runs a Pulse physiology engine in step with the simulator's clock and republishes its output as
 * ventilator patient-mechanics data. UpdateSimulationTime turns elapsed simulation seconds into
 * whole engine steps and carries the leftover fraction to the next call. Each step is advanced and
 * its data pulled under pulseEngineLock, the same lock object the input methods hand to
 * PulseHelper.PulseInput along with the engine. Each pulled row is split by engine data ID into
 * scalar and waveform sets using two legends, then raised through PulseVentMechanicsDataReady.
 */
using AltaLor.SDK.DataModels.VirtualVentilator.SampleData.RecordGenerator;
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using Pulse;
using Pulse.CDM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils
{
    public class PulseManager
    {
        /// <summary>
        /// Read when a PulseManager is constructed, to create records, and again for every data
        /// row, so it must be set before construction for plotting to find records.
        /// </summary>
        public static bool ExcelPlotOn = false;
        public static bool Pulse_UseSampleData = false;

        #region Recording Testing Prep Data

        private Pulse_Live_Output_Records records;
        #endregion


        #region Private Fields
        private PulseEngine _pulseEngine;
        private List<SEDataRequest> _dataRequests;
        private SEDataRequestManager _dataManager;
        private VentMechanicItemMetadataLegend scalarLegend;
        private VentMechanicItemMetadataLegend waveformLegend;
        /// <summary>
        /// Part of a time step left over from the last advance, added to the next one so no
        /// simulated time is lost to rounding.
        /// </summary>
        private double extraTime;
        /// <summary>
        /// Cached engine step size in seconds, refreshed whenever ResetEngine runs.
        /// </summary>
        private double timeStep;
        #endregion

        public PulseEngine PulseEngine { get => _pulseEngine; }

        #region Constructors / Initialization

        /// <summary>
        /// ResetEngine must come first, since the engine and request list it creates are what later
        /// steps depend on; the legends map the startup request lists for scalar and waveform data.
        /// </summary>
        public PulseManager()
        {
            // Log vers
            PulseHelper.CurrentPulseDefinitions.LogPulseVersion();

            ResetEngine();


            scalarLegend = new VentMechanicItemMetadataLegend(StartupInfo.PatientMechanicRequests);
            waveformLegend = new VentMechanicItemMetadataLegend(StartupInfo.PatientMechanicWaveformRequests);


            if (ExcelPlotOn)
            {
                records = new Pulse_Live_Output_Records(DataExtractionSpot.Source);
            }
        }

        /// <summary>
        /// Simulation time in seconds of the last advance; starts at 0, so the first call measures
        /// from zero.
        /// </summary>
        private double lastUpdatedTime = 0;
        private readonly object pulseEngineLock = new object();

        /// <summary>
        /// Replaces the engine and its data manager together, then re-reads the request list and
        /// step size. extraTime and lastUpdatedTime keep their values.
        /// </summary>
        public void ResetEngine()
        {
            (_pulseEngine, _dataManager) = PulseHelper.CurrentPulseDefinitions.GenerateNewPulseEngineInstance_DefaultPatient_VentilationOnly();
            _dataRequests = _dataManager.GetDataRequests();
            timeStep = _pulseEngine.GetTimeStep_s();
        }
        #endregion

        /// <summary>
        /// Advances only once more than one engine step has elapsed since the last advance. With a
        /// 0.02 s step, for example, a call 0.015 s later leaves lastUpdatedTime alone, so the gap
        /// keeps growing until a later call exceeds 0.02 s.
        /// </summary>
        public void UpdateSimulationTime(double currentSimulationTimeInSeconds)
        {

            if(currentSimulationTimeInSeconds < lastUpdatedTime)
            {
                // A rewind while simulating, or after a start outside MONITOR mode, rebases the
                // clock; the difference computed below is then zero, so nothing advances on this
                // call.
                if(ASLControl.State == ASLControl.AslStateEnum.SIMULATING || 
                    (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.MONITOR))
                {
                    // New ASL sim
                    lastUpdatedTime = currentSimulationTimeInSeconds;

                }
                else
                {
                    throw new NotImplementedException("Need to handle starting a new sim.");
                }
            }

            double newUpdateTime = currentSimulationTimeInSeconds - lastUpdatedTime;
            if(newUpdateTime > _pulseEngine.GetTimeStep_s())
            {
                AdvanceTimeAndRecordOutput(newUpdateTime);
                lastUpdatedTime = currentSimulationTimeInSeconds;
            }
        }

        /// <summary>
        /// Whole steps are taken and the remainder is carried forward. With a 0.02 s step, 0.05 s
        /// requested and no carry-over gives 2 iterations and leaves 0.01 s in extraTime for the
        /// next call. Only the advance and pull are locked; parsing runs outside the lock. A failed
        /// step throws and skips the remaining iterations after extraTime has already been updated.
        /// </summary>
        private void AdvanceTimeAndRecordOutput(double advanceBySeconds)
        {
            double totalAdvanceTime_s = advanceBySeconds + extraTime;
            int iterations = (int)(totalAdvanceTime_s / timeStep);
            extraTime = totalAdvanceTime_s - iterations * timeStep;

            for (int i = 0; i < iterations; i++)
            {
                double[] newLiveData;
                lock (pulseEngineLock)
                {
                    // Advance time
                    if (!_pulseEngine.AdvanceTimeStep())
                        throw new InvalidOperationException("Cound not advance time in Pulse");
                    // Get data output
                    newLiveData = _pulseEngine.PullData();
                }
                UpdateLiveData(newLiveData);
            }
        }

        #region External Communication

        /// <summary>
        /// Packs both collections into one args object so subscribers always receive the scalar and
        /// waveform data of the same time stamp together.
        /// </summary>
        private void BuildEventArgsAndTriggerEvent(VentPatientMechanics scalar_in, VentPatientMechanics waveform_in)
        {
            PulseVentMechanicsEventArgs eventArgsOut = new PulseVentMechanicsEventArgs();

            eventArgsOut.Scalar = scalar_in;
            eventArgsOut.Waveform = waveform_in;

            OnPulseVentMechanicsDataReady(eventArgsOut);
        }

        /// <summary>
        /// Event raised when new scalar and/or waveform data are produced by Pulse. With all the generation and transformation of data
        /// that occurs before sending the data outside of PulseManager, consider this the first publicly-available version of the
        /// scalar/waveform data. 
        /// </summary>
        public event EventHandler<PulseVentMechanicsEventArgs> PulseVentMechanicsDataReady;


        /// <summary>
        /// Event args type for passing ScalarWaveform events outside of PulseManager
        /// </summary>
        public class PulseVentMechanicsEventArgs : EventArgs
        {
            public AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase.VentPatientMechanics Scalar { get; set; }
            public AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase.VentPatientMechanics Waveform { get; set; }
        }

        /// <summary>
        /// Event raiser for OnPulseVentMechanicsDataReady
        /// </summary>
        /// <param name="e">Scalar waveform args to send with the event</param>
        protected virtual void OnPulseVentMechanicsDataReady(PulseVentMechanicsEventArgs e)
        {
            PulseVentMechanicsDataReady?.Invoke(this, e);
        }
        #endregion External Communication

        /// <summary>
        /// A row holds the timestamp first, then one value per data request in request order.
        /// Plotting runs before the try, but any exception during parsing or in event handlers is
        /// caught and written to the console, so that row is dropped and stepping continues.
        /// </summary>
        private void UpdateLiveData(double[] valuesFromPulse)
        {
             
            if (ExcelPlotOn)
            {
                records.PlotToExcel(valuesFromPulse[0], valuesFromPulse, DataExtractionSpot.Source);
            }

            // Parse values into objects
            try
            {
                VentPatientMechanics scalar = new VentPatientMechanics();
                VentPatientMechanics waveform = new VentPatientMechanics();

                //Validate that there are the same number of valus from Pulse as requested. +1 to account for the timestamp.
                if (valuesFromPulse.Length != _dataRequests.Count + 1)
                    throw new ArgumentException("FAILURE!!!!! Lengths of Pulse output data does not meet expected length.");

                double valueAtIndex_x;
                VentMechanicItemMetadata thisVentMechanicItem;

                string pulseId;
                double timeStamp = valuesFromPulse[0];

                // Both legends are checked for every ID, so one value can produce an item in the
                // scalar set, the waveform set, both or neither.
                for (int dataReqIndex = 0; dataReqIndex < _dataRequests.Count; dataReqIndex++)
                {
                    valueAtIndex_x = valuesFromPulse[dataReqIndex + 1];                   //Value x+1  for the int dataReqIndex+1 where x is the current data request index

                    pulseId = _dataRequests.ElementAt(dataReqIndex).GetPropertyName();      //Pulse ID / Name for data ID?  GetPropertyName is misleading.

                    // Check if the scalar list contains the id, if so create an object
                    thisVentMechanicItem = scalarLegend.GetEntryByPulseId(pulseId);

                    if (thisVentMechanicItem != null)
                        scalar.patientMechanics.Add(new VentMechanicItem(thisVentMechanicItem,
                                                                            (thisVentMechanicItem.Id.ToLower() == "breathstate") ? /*Convert Breath int code to enum name*/ (Enum.GetName(typeof(eBreathState), (int)valuesFromPulse[10])) : valueAtIndex_x.ToString(),
                                                                            timeStamp.ToString())
                                    );

                    // Check if the waveform list contains the id, if so create an object
                    thisVentMechanicItem = waveformLegend.GetEntryByPulseId(pulseId);

                    if (thisVentMechanicItem != null)
                        waveform.patientMechanics.Add(new VentMechanicItem(thisVentMechanicItem,
                                                                            valueAtIndex_x.ToString(),
                                                                            timeStamp.ToString())
                                    );

                }

                // Both collections carry the row's timestamp, which lets subscribers pair them.
                scalar.PulseTimeStamp = timeStamp;
                waveform.PulseTimeStamp = timeStamp;

                BuildEventArgsAndTriggerEvent(scalar, waveform);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        #region Input methods
        /// <summary>
        /// Calls the methods to update settings in Pulse engine (via Pulse engine object and lock object)
        /// </summary>
        /// <param name="targetModeObject">Target mode object</param>
        /// <param name="updatedVentSettingsData">Updated ventilator settings</param>
        public void UserNewVentAction(ModeOfVentilationItem targetModeObject, VentSettingsData updatedVentSettingsData)
        {
            PulseHelper.PulseInput.UserNewVentAction(_pulseEngine, pulseEngineLock, targetModeObject, updatedVentSettingsData);
        }

        public void UserNewPatientAction(PulsePatientActionDTO patientAction)
        {
            PulseHelper.PulseInput.UserNewPatientAction(_pulseEngine, pulseEngineLock, patientAction);
        }

        /// <summary>
        /// Returns true whenever the forwarded call does not throw.
        /// </summary>
        public bool SetStandbyMode(string ventMode, bool isStandby)
        {
            PulseHelper.PulseInput.SetStandbyMode(_pulseEngine, pulseEngineLock, ventMode, isStandby);
            return true;
        }

        /// <summary>
        /// Returns whatever string PulseInput produces for the hold, unchanged;
        /// PerformExpiratoryHold below does the same.
        /// </summary>
        public string PerformInspiratoryHold(bool performInspiratoryHold)
        {
            var respMechanics = PulseHelper.PulseInput.PerformInspiratoryHold(_pulseEngine, pulseEngineLock, performInspiratoryHold);
            return respMechanics;
        }
        public string PerformExpiratoryHold(bool performExpiratoryHold)
        {
            var respMechanics = PulseHelper.PulseInput.PerformExpiratoryHold(_pulseEngine, pulseEngineLock, performExpiratoryHold);
            return respMechanics;
        }
        #endregion Input methods

    }
}

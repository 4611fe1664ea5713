/*
 * Takes scalar and waveform ventilator mechanics raised by the PulseManager and adds alarm ranges,
 * rounded values, units and the peripheral FiO2 to the scalar set. It then publishes that set as
 * JSON through the static OnDataReceived event. The raw waveform samples feed a waveform builder
 * and a pressure-volume loop builder, and their ready events are relayed through OnDataReceived
 * too. The constructor wires these three subscriptions, so each engine update can lead to hub
 * pushes whenever the builders report output. Other methods publish fixed alarm parameters,
 * request the lung model list, and pass client-connection and reset calls on to the builders.
 */
using System;
using System.Threading.Tasks;
using ASLFileHandler;
using Newtonsoft.Json;
using AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput.VentMechanicsWaveformBuilder;
using AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput;
using AltaLor.SDK.DataModels.VirtualVentilator.SampleData.RecordGenerator;
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Scenario;
using static AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase.VentPatientMechanics;
using static AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseManager;

namespace AltaLor.SDK.FunctionClasses
{
    public class VirtualVentilatorControl_PatientMechanics
    {

        private Pulse_Live_Output_Records records;
        private readonly PulseManager _pulse;
        private VentMechanicsWaveformBuilder_SamplePlaceholderFile _ventMechanicsWaveformBuilder;
        private VentLoopsBuilder _ventLoopsBuilder;



        /// <summary>
        /// Static, so every instance shares one event and a subscriber gets pushes from all of
        /// them; MethodName in each args tells which push produced it.
        /// </summary>
        public static event ScenarioHandler.DataReceivedEvent? OnDataReceived;

        public VirtualVentilatorControl_PatientMechanics(PulseManager pulse)
        {
            _pulse = pulse;
            _pulse.PulseVentMechanicsDataReady += this.VentPatientMechanicsDataChanged;

            _ventMechanicsWaveformBuilder = new VentMechanicsWaveformBuilder_SamplePlaceholderFile();
            // The waveform builder is sized from the startup waveform duration and sampling
            // frequency before its WaveformReady handler is attached.
            _ventMechanicsWaveformBuilder.SetWaveformDurationAndFrequency(
                DataModels.VirtualVentilator.VentPatientMechanicsBase.StartupInfo
                    .WaveformDuration,
                DataModels.VirtualVentilator.VentPatientMechanicsBase.StartupInfo.DataPointFrequency);
            _ventMechanicsWaveformBuilder.WaveformReady += this.VentMechanicsWaveformsReady;

            _ventLoopsBuilder = new VentLoopsBuilder();
            // Both builders' ready events end in Push...ToHub methods that relay the builder's
            // JSON unchanged.
            _ventLoopsBuilder.LoopsReady += this.VentLoopsDataReady;
        }
       
        private void VentPatientMechanicsDataChanged(object? sender, PulseVentMechanicsEventArgs e)
        {
            // PushPatientMechanicsUpdateToHub contains no await, so it runs to completion
            // synchronously inside this event handler.
            PushPatientMechanicsUpdateToHub(e.Scalar,e.Waveform);
        }

        public async Task PushPatientMechanicsUpdateToHub(VentPatientMechanics scalar, VentPatientMechanics waveform)
        {
            // While paused, nothing is done at all: no hub push, and the waveform and loop
            // builders receive no samples.
            if (ASLControl.State == ASLControl.AslStateEnum.PAUSED)
            {
                return;
            }
            // Excel plotting sees the scalar and waveform before any alarm ranges, rounding or
            // unit changes, hence the PreHelper extraction spot.
            if(PulseManager.ExcelPlotOn){
                records.PlotToExcel(waveform.PulseTimeStamp, scalar, waveform, DataExtractionSpot.PreHelper);
            } 
            // Copies the current ASLControl state and mode onto the scalar record so they are
            // serialized with it.
            if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING || ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode!=ASLControl.AslRunMode.UNKNOWN)
            {
                scalar.state = ASLControl.State;
                scalar.mode = ASLControl.Mode;
            }
        
            // AddAlarmRange edits the scalar in place and returns the same object, so updatedData
            // and scalar are one instance.
            VentPatientMechanics? updatedData = AddAlarmRange(scalar);
            // Order matters: ranges are set first, then values rounded, then units fixed, all on
            // the object serialized below.
            RoundingVentMechanics(updatedData);
            UpdateVentMechanicsUnits(updatedData);

            if (updatedData != null) // to surpress exception to elvis the null
            {

                // FiO2 is left out of rounding and is replaced here with the peripheral FiO2 as a
                // string, so the engine's own FiO2 value is not published.
                updatedData.patientMechanics
                    .SingleOrDefault(x => x.id == "fractionInspiredOxygen")._value = Convert.ToString(PeripheralHelper.Fio2);

                // The whole record, including the alarm ranges and state set above, is sent as a
                // JSON string.
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = JsonConvert.SerializeObject(updatedData), CallType = "HubCall", MethodName = "PushPatientMechanicsUpdateToHub" });
            }
            // The builders receive the unprocessed waveform samples; only the loop builder also
            // gets the processed scalar list.
            _ventMechanicsWaveformBuilder.ReceiveNewData(waveform.patientMechanics, waveform.PulseTimeStamp);

            _ventLoopsBuilder.BuildPressureVolumeLoopData(waveform.patientMechanics, waveform.PulseTimeStamp , updatedData!.patientMechanics);
        } //PushPatientMechanicsUpdateToHub

        /// <summary>
        /// Only respirationRate has its units changed; an empty or null record is left untouched.
        /// </summary>
        private void UpdateVentMechanicsUnits(VentPatientMechanics? ventPatientMechanics)
        {
            if (ventPatientMechanics != null && ventPatientMechanics.patientMechanics.Count>0)
            {
                // Any guards the lookup, and SingleOrDefault throws if two entries share the id,
                // so ids in patientMechanics must be unique.
                if (ventPatientMechanics.patientMechanics.Any(x => x.id == "respirationRate"))
                {
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "respirationRate").units = "breaths/min";
                }
            }
        }

        /// <summary>
        /// Writes hard-coded alarm limits onto matching entries, for example tidalVolume gets 0 to
        /// 2000 with default limits 100 to 600; entries that are absent are skipped, and null or
        /// empty input comes back as is.
        /// </summary>
        private VentPatientMechanics AddAlarmRange(VentPatientMechanics ventPatientMechanics)
        {
            if (ventPatientMechanics != null && ventPatientMechanics.patientMechanics.Count > 0)
            {
                if (ventPatientMechanics.patientMechanics.Any(x => x.id == "tidalVolume"))
                {
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "tidalVolume").min = 0;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "tidalVolume").max = 2000;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "tidalVolume").defaultmin = 100;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "tidalVolume").defaultmax = 600;
                }

                if (ventPatientMechanics.patientMechanics.Any(x => x.id == "respirationRate"))
                {
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "respirationRate").min = 0;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "respirationRate").max = 200;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "respirationRate")
                        .defaultmin = 5;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "respirationRate")
                        .defaultmax = 20;
                }
                
                // meanAirwayPressure gets the same limits that SendAlarmParameters gives
                // peakInspiratoryPressure: 0 to 105, defaults 5 to 25.
                if (ventPatientMechanics.patientMechanics.Any(x => x.id == "meanAirwayPressure"))
                {
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "meanAirwayPressure").min = 0;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "meanAirwayPressure").max = 105;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "meanAirwayPressure")
                        .defaultmin = 5;
                    ventPatientMechanics.patientMechanics.SingleOrDefault(x => x.id == "meanAirwayPressure")
                        .defaultmax = 25;
                }
            }

            return ventPatientMechanics;
        }

        private void RoundingVentMechanics(VentPatientMechanics ventPatientMechanics)
        {
            if (ventPatientMechanics != null && ventPatientMechanics.patientMechanics.Count>0)
            {
                // Rounds each value except FiO2 and breathState to a whole number, with halves
                // away from zero, so "412.5" becomes "413", "-2.5" becomes "-3" and "7.49" becomes
                // "7"; each value must parse as a double.
                ventPatientMechanics.patientMechanics.Where(w => w.id != "fractionInspiredOxygen" && w.id != "breathState").ToList().ForEach(x => x._value = Convert.ToString(Math.Round(Convert.ToDouble(x._value),MidpointRounding.AwayFromZero)));
            }
        }

        /// <summary>
        /// Pushes alarm parameters data required for Alarm System to hub upon initial connection with HUB
        /// </summary>
        public async Task SendAlarmParameters()
        {
            // Five parameters are built, each allowed in the same three vent modes; the tidal
            // volume and respiration rate limits match those AddAlarmRange writes onto live data.
            List<VentPatientMechanicsAlarmParamters> alarmParameters = new List<VentPatientMechanicsAlarmParamters>();

            var alarmParam1 = new VentPatientMechanicsAlarmParamters();
            alarmParam1.id = "tidalVolume";
            alarmParam1.name = "Total Tidal Volume";
            alarmParam1.units = "mL";
            alarmParam1.min = 0;
            alarmParam1.max = 2000;
            alarmParam1.defaultmin = 100;
            alarmParam1.defaultmax = 600;
            alarmParam1.allowedVentModes = new List<string> { "vc_ac", "ac_pc", "cpap_plus_ps" };
            alarmParameters.Add(alarmParam1);

            var alarmParam2 = new VentPatientMechanicsAlarmParamters();
            alarmParam2.id = "respirationRate";
            alarmParam2.name = "RR";
            alarmParam2.units = "breaths/min";
            alarmParam2.min = 0;
            alarmParam2.max = 200;
            alarmParam2.defaultmin = 5;
            alarmParam2.defaultmax = 20;
            alarmParam2.allowedVentModes = new List<string> { "vc_ac", "ac_pc", "cpap_plus_ps" };
            alarmParameters.Add(alarmParam2);

            var alarmParam3 = new VentPatientMechanicsAlarmParamters();
            alarmParam3.id = "minuteVentilation";
            alarmParam3.name = "Minute Ventilation";
            alarmParam3.units = "L/min";
            alarmParam3.min = 0;
            alarmParam3.max = 75;
            alarmParam3.defaultmin = 5;
            alarmParam3.defaultmax = 10;
            alarmParam3.allowedVentModes = new List<string> { "vc_ac", "ac_pc", "cpap_plus_ps" };
            alarmParameters.Add(alarmParam3);

            // PEEP sets only a default minimum of 3; its defaultmax is not assigned.
            var alarmParam4 = new VentPatientMechanicsAlarmParamters();
            alarmParam4.id = "positiveEndExpiratoryPressure";
            alarmParam4.name = "PEEP";
            alarmParam4.units = "cmH2O";
            alarmParam4.min = 0;
            alarmParam4.max = 20;
            alarmParam4.defaultmin = 3;
            alarmParam4.allowedVentModes = new List<string> { "vc_ac", "ac_pc", "cpap_plus_ps" };
            alarmParameters.Add(alarmParam4);

            var alarmParam5 = new VentPatientMechanicsAlarmParamters();
            alarmParam5.id = "peakInspiratoryPressure";
            alarmParam5.name = "PIP";
            alarmParam5.units = "cmH2O";
            alarmParam5.min = 0;
            alarmParam5.max = 105;
            alarmParam5.defaultmin = 5;
            alarmParam5.defaultmax = 25;
            alarmParam5.allowedVentModes = new List<string> { "vc_ac", "ac_pc", "cpap_plus_ps" };
            alarmParameters.Add(alarmParam5);

            // Here Data is the list object itself rather than a JSON string, so serializing it is
            // left to the subscriber.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = alarmParameters, CallType = "HubCall", MethodName = "SendAlarmParameters" });
        }

        public async Task SendVVDisplayLungModelList()
        {
            // Raised with no Data, only the call type and method name.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { CallType = "HubCall", MethodName = "SendVVDisplayLungModelList" });
        }

        private void VentMechanicsWaveformsReady(object? sender, WaveformReadyEventArgs e)
        {
            // The builder supplies ready-made JSON, which is forwarded without change.
            PushPatientMechanicsWaveformsUpdateToHub(e.WaveformJson);
        }

        public async Task PushPatientMechanicsWaveformsUpdateToHub(string serializedJson)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = serializedJson, CallType = "HubCall", MethodName = "PushPatientMechanicsWaveformsUpdateToHub" });
        }

        public void NewClientConnected(string clientId)
        {
            // Client connections and the two resets below are passed straight to the waveform or
            // loop builder, which holds the state involved.
            this._ventMechanicsWaveformBuilder.NewClientConnected(clientId);
        }

        public void ResetXvalue()
        {
            _ventMechanicsWaveformBuilder.ResetXvalue();
        }
     
        public void ResetParametersForLoops()
        {
            _ventLoopsBuilder.ResetParametersForLoops();
        }

        private void VentLoopsDataReady(object? sender, LoopsReadyEventArgs e)
        {
            PushVentLoopsUpdateToHub(e.LoopsJson);
        }

        public async Task PushVentLoopsUpdateToHub(string serializedJson)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = serializedJson, CallType = "HubCall", MethodName = "PushVentLoopsUpdateToHub" });
        }
    }
 }

/*
 * Turns simulated patient values into monitor payloads and pushes them out through the static
 * OnDataReceived event, each push naming a hub method such as SendVitalsValues, SendLabDetails or
 * SendImageDetails. SetAllParameters builds a full TruMonitorData snapshot from nullable vitals
 * and waveform ids, reading waveform traces from CSV files and adding units and display ranges,
 * while SetAllLabs and SetAllImages do the same for the investigations seeded by the constructor.
 * Each snapshot is kept in static PeripheralHelper members. The resend methods replay those
 * snapshots, and UpdateVitals, UpdateWaveform and UpdateImage edit them in place, so a full
 * SetAllParameters call has to come before the single-value updates. The vitals and image sends
 * from those four methods depend on ASLControl.State and ASLControl.Mode, while the lab, note and
 * image sends from SetAllLabs and SetAllImages fire in every state.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static AltaLor.SDK.FunctionClasses.ScenarioControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLor.SDK.FunctionClasses
{
    /// <summary>
    /// Keeps one PulseManager, the caller's spontaneous-breath settings and an investigations model
    /// per instance. The monitor snapshots it builds go into static PeripheralHelper members and
    /// out through a static event, so every instance reads and overwrites the same shared state.
    /// </summary>
    public class PeripheralControl
    {
        /// <summary>
        /// Read only by SetAllParameters, which falls back to the Respiratory Rate entry of the
        /// current spontaneous-breath settings when no RR value is supplied.
        /// </summary>
        private SpontBreathControl _spontBreathControl;
        private PulseManager _pulse;
        private VirtualVentilatorControl_VentSettings _ventSettings;
        private VirtualVentilatorControl_PatientMechanics _patientMechanics;
        /// <summary>
        /// Starts as the application base directory and is shortened in place the first time a
        /// waveform CSV is looked up; the trimmed value is kept for later calls.
        /// </summary>
        private string dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// SetAllLabs finds each seeded lab and each tab entry with Single, which throws unless
        /// exactly one match exists, so the seeding at the end of this constructor is what makes
        /// later lab updates work.
        /// </summary>
        public PeripheralControl(SpontBreathControl spontBreathControl)
        {
            // A single PulseManager is created and passed to both ventilator controls, so the
            // Pulse, VentSettings and PatientMechanics properties all act on the same underlying
            // object.
            _pulse = new PulseManager();
            _ventSettings = new VirtualVentilatorControl_VentSettings(_pulse);
            _patientMechanics = new VirtualVentilatorControl_PatientMechanics(_pulse);
            _spontBreathControl = spontBreathControl;
            CurrentInvestigations = new Investigations();
            AddAllLabsInvisible();
        }
        public PulseManager Pulse { get { return _pulse; } }
        public VirtualVentilatorControl_VentSettings VentSettings { get { return _ventSettings; } }
        public VirtualVentilatorControl_PatientMechanics PatientMechanics { get { return _patientMechanics; } }
        //event handler callback that is invoked by this class when it wants to send data to TruMonitor
        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
        /// <summary>
        /// Publicly settable; a replacement must still hold the lab keys and tab entries that
        /// SetAllLabs looks up, or its Single calls throw.
        /// </summary>
        public Investigations CurrentInvestigations { get; set; }

        /// <summary>
        /// Builds a complete monitor snapshot in stages: first the vitals with their visibility
        /// flags, then one waveform entry per trace type, then units and ranges, and last the
        /// current ASL state and mode. The snapshot replaces PeripheralHelper.LatestTruMonitorVals,
        /// which UpdateVitals and UpdateWaveform later edit, so this call has to run first. Vitals
        /// are sent only in the UNCONNECTED state or while live. The returned flag is the
        /// connection status, read after the IsPMConnectedAlready event has been raised.
        /// </summary>
        public async Task<bool> SetAllParameters(VitalsParameters parameters, VitalsWaveforms waveforms, int transitionTime = 0)
        {
            // A new payload is built on every call, so any value changed earlier through
            // UpdateVitals is lost once this snapshot replaces the stored one.
            TruMonitorData newTruMonData = new TruMonitorData();

            //Add all parameters from sim
            if (parameters.HeartRate != null)
            {
                // A present vital becomes one ParameterData that carries the shared transitionTime
                // and turns its display on. An absent one only turns the display off and leaves no
                // parameter of that type in the payload.
                newTruMonData.parameters.Add(new ParameterData("heartRate", parameters.HeartRate!.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("ecg", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("ecg", false));
            }
            
            // Blood pressure needs both halves: with only systolic or only diastolic set, neither
            // is sent and the bp display is hidden.
            if (parameters.Systolic != null && parameters.Diastolic != null)
            {
                newTruMonData.parameters.Add(new ParameterData("systolic", parameters.Systolic!.Value, transitionTime));
                newTruMonData.parameters.Add(new ParameterData("diastolic", parameters.Diastolic!.Value, transitionTime));

                //Calculate, store, and send MAP as well
                int map = CalculateMap(parameters.Systolic!.Value, parameters.Diastolic!.Value);
                // Each BP type was added exactly once just above, so SingleOrDefault finds it and
                // the null-forgiving access cannot fail here; both halves carry the same mean
                // arterial pressure.
                newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.map = map;
                newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.map = map;

                newTruMonData.visibilities.Add(new VisibilityData("bp", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("bp", false));
            }
            if (parameters.Spo2 != null)
            {
                newTruMonData.parameters.Add(new ParameterData("spo2", parameters.Spo2!.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("spo2", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("spo2", false));
            }
            if (parameters.Etco2 != null)
            {
                newTruMonData.parameters.Add(new ParameterData("etco2", parameters.Etco2!.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("etco2", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("etco2", false));
            }
            // Respiratory rate is handled differently from the other vitals. Without a supplied
            // value it falls back to the spontaneous-breath settings, and its display is switched
            // on in every case.
            if (parameters.Rr != null)
            {
                newTruMonData.parameters.Add(new ParameterData("rr", parameters.Rr!.Value, transitionTime));
            }
            else
            {
                // Takes the first entry named Respiratory Rate. When none exists, the payload gets
                // no rr parameter, but the rr display is still turned on below.
                var respiratory = _spontBreathControl.CurrentSpontBreath.SpontBreath.Where(x => x.Name == "Respiratory Rate").FirstOrDefault();
                if (respiratory != null)
                {
                    var respiratoryRate = respiratory.BaseValue;
                    // BaseValue is converted to double whatever its stored type, and the same
                    // transitionTime applies as for a supplied value.
                    newTruMonData.parameters.Add(new ParameterData("rr", Convert.ToDouble(respiratoryRate), transitionTime));
                }
            }
            newTruMonData.visibilities.Add(new VisibilityData("rr", true));
            if (parameters.Temp != null)
            {
                newTruMonData.parameters.Add(new ParameterData("temp", parameters.Temp!.Value, transitionTime));
                newTruMonData.visibilities.Add(new VisibilityData("temp", true));
            }
            else
            {
                newTruMonData.visibilities.Add(new VisibilityData("temp", false));
            }
            

            //Add waveforms for each
            WaveformDescriptions waveformOptions = PeripheralHelper.WaveformOptions;

            //Normalise the directory name
            int indexOfBin = dir.IndexOf("bin");
            // Everything from the first occurrence of "bin" onward is dropped, so
            // "C:\app\bin\Debug\net6.0\" becomes "C:\app\". The shortened path no longer contains
            // "bin", so later calls leave it unchanged.
            if (indexOfBin >= 0)
                dir = dir.Remove(indexOfBin);

            //Add ecg
            if (waveforms.Ecg != null)
            {
                // SingleOrDefault returns null when no option has this id and throws when several
                // do. Either way the call fails here, before anything is stored or sent.
                string description = waveformOptions.ecg.SingleOrDefault(x => x.waveformId == waveforms.Ecg.Value).description;

                //Remove any characters that cannot be used for the CSV filename ('/', '\', etc.)
                string validDescription = CheckAndReplaceSpecialCharacters(description);

                // The trace file is chosen by the cleaned option description. On Windows, a
                // description "A/B" with the base "C:\app\" resolves to
                // C:\app\wwwroot\images\TruMonitor\WaveformData\ecg\A-B.csv.
                var fullpath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "WaveformData", "ecg", validDescription + ".csv");

                // A missing file is not an error: the entry keeps the selected id but gets an
                // empty trace string.
                if (System.IO.File.Exists(fullpath))
                {
                    String line = string.Empty;
                    System.IO.StreamReader file = new System.IO.StreamReader(fullpath);
                    List<string[]> csv = new List<string[]>();
                    while ((line = file.ReadLine()) != null)
                    {
                        // Each line is split on every comma with no quote handling, and the fields
                        // stay strings; a line "0,1.5" becomes the array ["0","1.5"].
                        csv.Add(line.Split(','));
                    }
                    // The rows serialise as a JSON array of string arrays, for example
                    // [["0","1.5"],["1","1.7"]], and this text becomes the trace stored on the
                    // entry.
                    var waveformJSON = Newtonsoft.Json.JsonConvert.SerializeObject(csv);
                    newTruMonData.waveforms.Add(new WaveformData("ecg", waveforms.Ecg.Value, waveformJSON));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("ecg", waveforms.Ecg.Value, ""));
                }
            }
            else
            {
                // With no waveform selected, an entry is still added with a null id, so every
                // payload built here holds exactly one ecg, bp, spo2 and etco2 entry.
                // UpdateWaveform depends on finding that entry by type.
                newTruMonData.waveforms.Add(new WaveformData("ecg", null, ""));
            }

            //Add bp
            if (waveforms.Bp != null)
            {
                // Blood pressure, SpO2 and EtCO2 traces follow the ECG steps exactly, each with
                // its own option list and a subfolder named after the type.
                string description = waveformOptions.bp.SingleOrDefault(x => x.waveformId == waveforms.Bp.Value).description;

                //Remove any characters that cannot be used for the CSV filename ('/', '\', etc.)
                string validDescription = CheckAndReplaceSpecialCharacters(description);

                var fullpath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "WaveformData", "bp", validDescription + ".csv");

                if (System.IO.File.Exists(fullpath))
                {
                    String line = string.Empty;
                    System.IO.StreamReader file = new System.IO.StreamReader(fullpath);
                    List<string[]> csv = new List<string[]>();
                    while ((line = file.ReadLine()) != null)
                    {
                        csv.Add(line.Split(','));
                    }
                    var waveformJSON = Newtonsoft.Json.JsonConvert.SerializeObject(csv);
                    newTruMonData.waveforms.Add(new WaveformData("bp", waveforms.Bp.Value, waveformJSON));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("bp", waveforms.Bp.Value, ""));
                }
            }
            else
            {
                newTruMonData.waveforms.Add(new WaveformData("bp", null, ""));
            }

            //Add spo2
            if (waveforms.SpO2 != null)
            {
                string description = waveformOptions.spo2.SingleOrDefault(x => x.waveformId == waveforms.SpO2.Value).description;

                //Remove any characters that cannot be used for the CSV filename ('/', '\', etc.)
                string validDescription = CheckAndReplaceSpecialCharacters(description);

                var fullpath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "WaveformData", "spo2", validDescription + ".csv");

                if (System.IO.File.Exists(fullpath))
                {
                    String line = string.Empty;
                    System.IO.StreamReader file = new System.IO.StreamReader(fullpath);
                    List<string[]> csv = new List<string[]>();
                    while ((line = file.ReadLine()) != null)
                    {
                        csv.Add(line.Split(','));
                    }
                    var waveformJSON = Newtonsoft.Json.JsonConvert.SerializeObject(csv);
                    newTruMonData.waveforms.Add(new WaveformData("spo2", waveforms.SpO2.Value, waveformJSON));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("spo2", waveforms.SpO2.Value, ""));
                }
            }
            else
            {
                newTruMonData.waveforms.Add(new WaveformData("spo2", null, ""));
            }
            
            //Add etco2
            if (waveforms.EtCo2 != null)
            {
                string description = waveformOptions.etco2.SingleOrDefault(x => x.waveformId == waveforms.EtCo2.Value).description;

                //Remove any characters that cannot be used for the CSV filename ('/', '\', etc.)
                string validDescription = CheckAndReplaceSpecialCharacters(description);

                var fullpath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "WaveformData", "etco2", validDescription + ".csv");

                if (System.IO.File.Exists(fullpath))
                {
                    String line = string.Empty;
                    System.IO.StreamReader file = new System.IO.StreamReader(fullpath);
                    List<string[]> csv = new List<string[]>();
                    while ((line = file.ReadLine()) != null)
                    {
                        csv.Add(line.Split(','));
                    }
                    var waveformJSON = Newtonsoft.Json.JsonConvert.SerializeObject(csv);
                    newTruMonData.waveforms.Add(new WaveformData("etco2", waveforms.EtCo2.Value, waveformJSON));
                }
                else
                {
                    newTruMonData.waveforms.Add(new WaveformData("etco2", waveforms.EtCo2.Value, ""));
                }
            }
            else
            {
                newTruMonData.waveforms.Add(new WaveformData("etco2", null, ""));
            }
            

            //Add units
            await AddUnits(newTruMonData);

            //Add ranges
            await AddRanges(newTruMonData);

            //Add Current ASL State
            newTruMonData.state = ASLControl.State;

            //Add Current Mode
            newTruMonData.mode = ASLControl.Mode;

            //Update the state in PeripheralHelper
            PeripheralHelper.LatestTruMonitorVals = newTruMonData;

            var pmData = JsonConvert.SerializeObject(newTruMonData);
            
            // In the UNCONNECTED state the vitals still go out as SendVitalsValues. This state and
            // the live states tested next cannot both hold, so at most one vitals send happens per
            // call.
            if (ASLControl.State == ASLControl.AslStateEnum.UNCONNECTED)          //SendVitalstoLogBook
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = newTruMonData,
                    CallType = "HubCall",
                    MethodName = "SendVitalsValues"
                });
            }

            // Live means SIMULATING in any mode, or SIMULATIONSTARTED in any mode other than
            // INSTRUCTOR. The same test gates the sends in UpdateVitals, UpdateWaveform and
            // UpdateImage, and together with PAUSED it selects the replay branch in
            // SendLatestDetailsToClient.
            if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING 
                || (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.INSTRUCTOR))
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = newTruMonData,
                    CallType = "HubCall",
                    MethodName = "SendVitalsValues"
                });
            }
            //Return true if PM is connected, false if not - this will be reported back to TC to show the data transfer requests on the instructor app 
            try
            {
                // Only this last invocation sits inside the try, so a handler throwing here yields
                // false, while a throw during the vitals sends above propagates to the caller.
                // Invoke calls each handler in turn before returning, so the flag below is read
                // after all of them have run.
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = newTruMonData,
                    CallType = "HubCall",
                    MethodName = "IsPMConnectedAlready"
                });
                return PeripheralHelper.IsPMConnectedAlready;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting vitals on Patient Monitor " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Replaces only ':' and '/' with '-', so "1:1 A/B" becomes "1-1 A-B". Every other
        /// character, backslash included, passes through unchanged, and a null description throws.
        /// </summary>
        private string CheckAndReplaceSpecialCharacters(string description)
        {
            description = description.Replace(":", "-");
            description = description.Replace("/", "-");
            return description;
        }

        /// <summary>
        /// Attaches a fixed unit string to each parameter type that is present and skips absent
        /// ones. It contains no await, so it runs to completion before its task is returned.
        /// UpdateVitals does not call it, so a parameter first added there has no units.
        /// </summary>
        private async Task AddUnits(TruMonitorData newTruMonData)
        {
            //Set units
            if (newTruMonData.parameters.Any(x => x.type == "heartRate"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "heartRate")!.units = "bpm";
            if (newTruMonData.parameters.Any(x => x.type == "systolic"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.units = "mmHg";
            if (newTruMonData.parameters.Any(x => x.type == "diastolic"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.units = "mmHg";
            if (newTruMonData.parameters.Any(x => x.type == "spo2"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "spo2")!.units = "%";
            if (newTruMonData.parameters.Any(x => x.type == "etco2"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "etco2")!.units = "mmHg";
            if (newTruMonData.parameters.Any(x => x.type == "rr"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "rr")!.units = "breaths/min";
            if (newTruMonData.parameters.Any(x => x.type == "temp"))
                newTruMonData.parameters.SingleOrDefault(x => x.type == "temp")!.units = "°C";
        }

        /// <summary>
        /// Sets display limits for each parameter present. Heart rate takes the range of the
        /// selected ECG option, or 30–230 when no ECG trace is selected or its id is not in the
        /// option list. An ECG range of exactly 0 and 0 acts as a switch: systolic, diastolic,
        /// SpO2, EtCO2 and RR then get 0–0 too, and otherwise they get fixed limits. Temperature
        /// always gets 25–45.
        /// </summary>
        private async Task AddRanges(TruMonitorData newTruMonData)
        {
            double max = 230, min = 30;
            // The ECG entry comes from the payload itself, so a null id, which SetAllParameters
            // writes when no ECG trace is chosen, keeps the defaults.
            var waveformID = newTruMonData.waveforms.FirstOrDefault(x => x.type == "ecg")?.waveformId;
            if(waveformID != null)
            {
                // FirstOrDefault means a missing or duplicated id never throws here; an unmatched
                // id keeps the defaults and the first duplicate wins.
                var currOption = PeripheralHelper.WaveformOptions.ecg.FirstOrDefault(x => x.waveformId == waveformID);
                if(currOption != null)
                {
                    max = currOption.range.upperLimit;
                    min = currOption.range.lowerLimit;
                }
            }

            if (newTruMonData.parameters.Any(x => x.type == "heartRate"))
            {
                newTruMonData.parameters.SingleOrDefault(x => x.type == "heartRate")!.max = max;
                newTruMonData.parameters.SingleOrDefault(x => x.type == "heartRate")!.min = min;

            }
            if (newTruMonData.parameters.Any(x => x.type == "systolic"))
            {
                // Example: an ECG option with range 0..0 gives heart rate 0–0 and, through this
                // test, systolic 0–0 as well; any other range, such as 20..300, leaves systolic at
                // the fixed 10–230.
                if (max == 0 && min == 0)
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.max = 0;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.min = 0;
                }
                else
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.max = 230;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "systolic")!.min = 10;
                }
            }
            if (newTruMonData.parameters.Any(x => x.type == "diastolic"))
            {
                if (max == 0 && min == 0)
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.max = 0;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.min = 0;
                }
                else
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.max = 230;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "diastolic")!.min = 10;
                }
            }
            if (newTruMonData.parameters.Any(x => x.type == "spo2"))
            {
                if (max == 0 && min == 0)
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "spo2")!.max = 0;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "spo2")!.min = 0;
                }
                else
                {
                    // Whenever the ECG range is not 0 and 0, SpO2 is limited to 30–100 here, EtCO2
                    // to 0–150 and RR to 0–100, whatever the ECG limits are.
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "spo2")!.max = 100;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "spo2")!.min = 30;
                }
            }
            if (newTruMonData.parameters.Any(x => x.type == "etco2"))
            {
                if (max == 0 && min == 0)
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "etco2")!.max = 0;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "etco2")!.min = 0;
                }
                else
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "etco2")!.max = 150;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "etco2")!.min = 0;
                }
            }
            // Temperature does not look at the ECG range at all and is always limited to 25–45.
            if (newTruMonData.parameters.Any(x => x.type == "temp"))
            {
                newTruMonData.parameters.SingleOrDefault(x => x.type == "temp")!.max = 45;
                newTruMonData.parameters.SingleOrDefault(x => x.type == "temp")!.min = 25;
            }
            if (newTruMonData.parameters.Any(x => x.type == "rr"))
            {
                if (max == 0 && min == 0)
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "rr")!.max = 0;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "rr")!.min = 0;
                }
                else
                {
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "rr")!.max = 100;
                    newTruMonData.parameters.SingleOrDefault(x => x.type == "rr")!.min = 0;
                }
            }
        }

        /// <summary>
        /// Weights diastolic twice, (sys + 2 × dia) / 3, and rounds to the nearest integer with the
        /// default half-to-even rule of Math.Round. Example: 120/80 gives 280 / 3 = 93.33, so 93;
        /// 120.5/80 gives exactly 93.5, which rounds to the even 94. UpdateVitals passes 0 for a
        /// missing half, so 120 with no diastolic gives 40.
        /// </summary>
        private int CalculateMap(double sys, double dia)
        {
            var map = Convert.ToInt32(Math.Round((sys + (2 * dia)) / 3));
            return map;
        }

        /// <summary>
        /// Seeds every lab group with entries at value 0, each built with a final true argument,
        /// and adds one tab entry per group with visibility off. The key strings here are the ones
        /// SetAllLabs looks up, so renaming one here without changing it there makes its Single
        /// call throw.
        /// </summary>
        private void AddAllLabsInvisible()
        {
            //Add Blood Gas Labs
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_ph", 0, null, true));
            // The third argument is a display unit that includes its brackets; pH and INR, like
            // the viral entries, pass null instead.
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_pco", 0, "(kPa)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_po", 0, "(kPa)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_base_excess", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_hco", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_sao", 0, "(%)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_f", 0, "(%)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_lactate", 0, "(mmol/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_na", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_k", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.bloodGas.Add(new LabSetting("abg_glucose", 0, "(mg/dL)", true));
            // One tab entry per group, starting hidden. SetAllLabs later recomputes the bloodGas,
            // biochemistry and haem entries from the values it receives.
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("bloodGas", false));

            //Add Biochemistry Labs
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_na", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_k", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_bun", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_creat", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_mg2", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_adjca2", 0, "(g/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_crp", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_bicarb", 0, "(mEq/L)", true));
            CurrentInvestigations.labs.biochemistry.Add(new LabSetting("bio_tropt", 0, "(ng/mL)", true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("biochemistry", false));

            //Add Haematology Labs
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_hb", 0, "(g/dL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_wcc", 0, "(10³/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_neutrophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_lymphocytes", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_monocytes", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_bands", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_eosinophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_basophils", 0, "(10⁹/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_plt", 0, "(10³/µL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_mcv", 0, "(fL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_hct", 0, "(%)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_esr", 0, "(mm/h)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_ddimer", 0, "(µg/mL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_pt", 0, "(s)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_aptt", 0, "(s)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_fibrinogen", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.haem.Add(new LabSetting("haem_inr", 0, null, true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("haem", false));

            //Add Additional Labs
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_alt", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ast", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_alp", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_albumin", 0, "(g/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_total_protein", 0, "(g/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_bilirubin", 0, "(mg/dL)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ggt", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ldh", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_procalcitonin", 0, "(U/L)", true));
            CurrentInvestigations.labs.additional.Add(new LabSetting("add_ferritin", 0, "(U/L)", true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("additional", false));

            //Add Viral Labs
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_sars_cov2", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_infl_a", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_infl_b", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_h1n1", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_resp_sync", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_adeno", 0, null, true));
            CurrentInvestigations.labs.viral.Add(new LabSetting("vir_rhino", 0, null, true));
            CurrentInvestigations.labVisibilities.Add(new LabDisplayOptions("viral", false));

            // Set once here; no other method in this class changes displayTab.
            CurrentInvestigations.displayOptions.displayTab = "dismiss";
        }

        /// <summary>
        /// Images are rebuilt only when the condition carries an image set; otherwise the previous
        /// images stay and no image event is raised. Labs are always updated, and SetAllLabs reads
        /// all three lab groups, so a null VitalsLabsAbg, VitalsLabsBio or VitalsLabsHema throws
        /// there.
        /// </summary>
        public async Task SetInvestigations(PatientConditions condition)
        {
            if (condition.VitalsImages != null)
            {
                await SetAllImages(condition.VitalsImages);
            }
            await SetAllLabs(condition.VitalsLabsAbg, condition.VitalsLabsBio, condition.VitalsLabsHema);
        }

        /// <summary>
        /// Rebuilds the image list from scratch with one entry per image that is present, typed
        /// xray, ct, ecg12Lead or uss, and sends it without any state check.
        /// </summary>
        public async Task SetAllImages(VitalsImages images)
        {
            // Clearing first means an image left out of this set disappears instead of keeping its
            // old file name.
            CurrentInvestigations.images.Clear();
            if (images.XRayImage != null)
            {
                CurrentInvestigations.images.Add(new TruMonImageNoDesc() { type = "xray", temporaryImageFileName = images.XRayImage.ImagePath });
            }
            if (images.CtImage != null)
            {
                CurrentInvestigations.images.Add(new TruMonImageNoDesc() { type = "ct", temporaryImageFileName = images.CtImage.ImagePath });
            }
            if (images.EcgImage != null)
            {
                CurrentInvestigations.images.Add(new TruMonImageNoDesc() { type = "ecg12Lead", temporaryImageFileName = images.EcgImage.ImagePath });
            }
            if (images.UltrasoundImage != null)
            {
                CurrentInvestigations.images.Add(new TruMonImageNoDesc() { type = "uss", temporaryImageFileName = images.UltrasoundImage.ImagePath });
            }

            // The list object itself is stored, not a copy. UpdateImage edits to
            // PeripheralHelper.LatestImages therefore change CurrentInvestigations.images as well.
            PeripheralHelper.LatestImages = CurrentInvestigations.images;
            var imageDetails = JsonConvert.SerializeObject(CurrentInvestigations.images);

            // Unlike UpdateImage, this send happens in every state and mode, and the images go out
            // as a JSON string rather than an object.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = imageDetails,
                CallType = "HubCall",
                MethodName = "SendImageDetails"
            });

        }

        /// <summary>
        /// Copies supplied lab values onto the seeded entries and hides any entry without a value.
        /// Each of the bloodGas, biochemistry and haem tabs is then shown exactly when at least one
        /// entry in its group is unhidden. Only part of each group is touched: eight of the eleven
        /// blood-gas keys, all nine biochemistry keys and eleven of the seventeen haematology keys.
        /// The whole investigations model is then stored and sent as JSON with no state check.
        /// </summary>
        public async Task SetAllLabs(VitalsLabsAbg abgs, VitalsLabsBio bio, VitalsLabsHema haem)
        {
            if (CurrentInvestigations.labs.bloodGas.Any())
            {
                // Single throws if a seeded key is missing or appears twice, which is why these
                // keys must match AddAllLabsInvisible.
                var pH = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_ph");
                var pco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_pco");
                var po = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_po");
                var baseExcess = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_base_excess");
                var hco = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_hco");
                var sao = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_sao");
                var fio2 = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_f");
                var lactate = CurrentInvestigations.labs.bloodGas.Single(x => x.key == "abg_lactate");

                //Handle ph visibility
                if (abgs.PH.HasValue)
                {
                    // A supplied value overwrites the stored one and unhides it. A missing value
                    // only hides the entry, so the previous value stays stored but hidden.
                    pH.value = abgs.PH.Value;
                    pH.isHidden = false;
                }
                else
                {
                    pH.isHidden = true;
                }

                //Handle pCO visibility
                if (abgs.PCo2.HasValue)
                {
                    pco.value = abgs.PCo2.Value;
                    pco.isHidden = false;
                }
                else
                {
                    pco.isHidden = true;
                }

                //Handle pO visibility
                if (abgs.PO2.HasValue)
                {
                    po.value = abgs.PO2.Value;
                    po.isHidden = false;
                }
                else
                {
                    po.isHidden = true;
                }

                //Handle Base Excess visibility
                if (abgs.BaseExcess.HasValue)
                {
                    baseExcess.value = abgs.BaseExcess.Value;
                    baseExcess.isHidden = false;
                }
                else
                {
                    baseExcess.isHidden = true;
                }

                //Handle HCO3 visibility
                if (abgs.Hco3.HasValue)
                {
                    hco.value = abgs.Hco3.Value;
                    hco.isHidden = false;
                }
                else
                {
                    hco.isHidden = true;
                }

                //Handle sO2 visibility
                if (abgs.SaO2.HasValue)
                {
                    sao.value = abgs.SaO2.Value;
                    sao.isHidden = false;
                }
                else
                {
                    sao.isHidden = true;
                }

                //Handle fiO2 visibility
                if (abgs.FiO2.HasValue)
                {
                    fio2.value = abgs.FiO2.Value;
                    fio2.isHidden = false;
                }
                else
                {
                    fio2.isHidden = true;
                }

                //Handle Lactate visibility
                if (abgs.Lactate.HasValue)
                {
                    lactate.value = abgs.Lactate.Value;
                    lactate.isHidden = false;
                }
                else
                {
                    lactate.isHidden = true;
                }
            }
            if (CurrentInvestigations.labs.biochemistry.Any())
            {
                var na = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_na");
                var k = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_k");
                // The Urea value is stored under the bio_bun key.
                var urea = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bun");
                var creat = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_creat");
                var mg = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_mg2");
                var ca = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_adjca2");
                var crp = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_crp");
                var bicarb = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_bicarb");
                var trop = CurrentInvestigations.labs.biochemistry.Single(x => x.key == "bio_tropt");

                //Handle Na visibility
                if (bio.Na.HasValue)
                {
                    na.value = bio.Na.Value;
                    na.isHidden = false;
                }
                else
                {
                    na.isHidden = true;
                }

                //Handle K visibility
                if (bio.K.HasValue)
                {
                    k.value = bio.K.Value;
                    k.isHidden = false;
                }
                else
                {
                    k.isHidden = true;
                }

                //Handle Urea visibility
                if (bio.Urea.HasValue)
                {
                    urea.value = bio.Urea.Value;
                    urea.isHidden = false;
                }
                else
                {
                    urea.isHidden = true;
                }

                //Handle Creatinine visibility
                if (bio.Creatinine.HasValue)
                {
                    creat.value = bio.Creatinine.Value;
                    creat.isHidden = false;
                }
                else
                {
                    creat.isHidden = true;
                }

                //Handle Mg visibility
                if (bio.Mg.HasValue)
                {
                    mg.value = bio.Mg.Value;
                    mg.isHidden = false;
                }
                else
                {
                    mg.isHidden = true;
                }

                //Handle Ca visibility
                if (bio.AdjustedCa.HasValue)
                {
                    ca.value = bio.AdjustedCa.Value;
                    ca.isHidden = false;
                }
                else
                {
                    ca.isHidden = true;
                }

                //Handle CRP visibility
                if (bio.Crp.HasValue)
                {
                    crp.value = bio.Crp.Value;
                    crp.isHidden = false;
                }
                else
                {
                    crp.isHidden = true;
                }

                //Handle Bicarb visibility
                if (bio.Bicarb.HasValue)
                {
                    bicarb.value = bio.Bicarb.Value;
                    bicarb.isHidden = false;
                }
                else
                {
                    bicarb.isHidden = true;
                }

                //Handle Troponin visibility
                if (bio.Troponin.HasValue)
                {
                    trop.value = bio.Troponin.Value;
                    trop.isHidden = false;
                }
                else
                {
                    trop.isHidden = true;
                }
            }
            if (CurrentInvestigations.labs.haem.Any())
            {
                // Neutrophils, lymphocytes, monocytes, bands, eosinophils and basophils are not
                // looked up. Their entries keep their seeded state but still count toward the haem
                // tab below.
                var hb = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hb");
                var wcc = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_wcc");
                var plt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_plt");
                var mcv = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_mcv");
                var hct = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_hct");
                var esr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_esr");
                var ddimer = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_ddimer");
                var pt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_pt");
                var aptt = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_aptt");
                var fib = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_fibrinogen");
                var inr = CurrentInvestigations.labs.haem.Single(x => x.key == "haem_inr");


                //Handle Hb visibility
                if (haem.Hb.HasValue)
                {
                    hb.value = haem.Hb.Value;
                    hb.isHidden = false;
                }
                else
                {
                    hb.isHidden = true;
                }

                //Handle WCC visibility
                if (haem.Wcc.HasValue)
                {
                    wcc.value = haem.Wcc.Value;
                    wcc.isHidden = false;
                }
                else
                {
                    wcc.isHidden = true;
                }

                //Handle PLT visibility
                if (haem.Plt.HasValue)
                {
                    plt.value = haem.Plt.Value;
                    plt.isHidden = false;
                }
                else
                {
                    plt.isHidden = true;
                }

                //Handle MCV visibility
                if (haem.Mcv.HasValue)
                {
                    mcv.value = haem.Mcv.Value;
                    mcv.isHidden = false;
                }
                else
                {
                    mcv.isHidden = true;
                }

                //Handle HCT visibility
                if (haem.Hct.HasValue)
                {
                    hct.value = haem.Hct.Value;
                    hct.isHidden = false;
                }
                else
                {
                    hct.isHidden = true;
                }

                //Handle ESR visibility
                if (haem.Esr.HasValue)
                {
                    esr.value = haem.Esr.Value;
                    esr.isHidden = false;
                }
                else
                {
                    esr.isHidden = true;
                }

                //Handle D-Dimer visibility
                if (haem.DDimer.HasValue)
                {
                    ddimer.value = haem.DDimer.Value;
                    ddimer.isHidden = false;
                }
                else
                {
                    ddimer.isHidden = true;
                }

                //Handle PT visibility
                if (haem.Pt.HasValue)
                {
                    pt.value = haem.Pt.Value;
                    pt.isHidden = false;
                }
                else
                {
                    pt.isHidden = true;
                }

                //Handle APTT visibility
                if (haem.Aptt.HasValue)
                {
                    aptt.value = haem.Aptt.Value;
                    aptt.isHidden = false;
                }
                else
                {
                    aptt.isHidden = true;
                }

                //Handle Fibrinogen visibility
                if (haem.Fibrinogen.HasValue)
                {
                    fib.value = haem.Fibrinogen.Value;
                    fib.isHidden = false;
                }
                else
                {
                    fib.isHidden = true;
                }

                //Handle INR visibility
                if (haem.Inr.HasValue)
                {
                    inr.value = haem.Inr.Value;
                    inr.isHidden = false;
                }
                else
                {
                    inr.isHidden = true;
                }
            }

            
            // A tab is shown when any entry in its group is unhidden, untouched entries included.
            // Example: a call with only Hb set unhides haem_hb, which turns the haem tab on.
            if (CurrentInvestigations.labs.bloodGas.Any(x => x.isHidden == false))
                CurrentInvestigations.labVisibilities.Single(x => x.type == "bloodGas").visible = true;
            else
                CurrentInvestigations.labVisibilities.Single(x => x.type == "bloodGas").visible = false;

            //Determine visibility of biochem tab
            if (CurrentInvestigations.labs.biochemistry.Any(x => x.isHidden == false))
                CurrentInvestigations.labVisibilities.Single(x => x.type == "biochemistry").visible = true;
            else
                CurrentInvestigations.labVisibilities.Single(x => x.type == "biochemistry").visible = false;

            //Determine visibility of haem tab
            if (CurrentInvestigations.labs.haem.Any(x => x.isHidden == false))
                CurrentInvestigations.labVisibilities.Single(x => x.type == "haem").visible = true;
            else
                CurrentInvestigations.labVisibilities.Single(x => x.type == "haem").visible = false;

            //Update the latest lab results
            PeripheralHelper.LatestInvestigations = CurrentInvestigations;
            // LatestInvestigations now refers to this same model object, which ResendLabs
            // serialises again each time it runs.
            var labDetails = JsonConvert.SerializeObject(CurrentInvestigations);

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = labDetails,
                CallType = "HubCall",
                MethodName = "SendLabDetails"
            });
        }

        /// <summary>
        /// Forwards the notes unchanged as SendNotes in any state. They are not written to
        /// PeripheralHelper.LatestInstructorNotes, which is what ResendInstructorNotes replays.
        /// </summary>
        public async Task SendNotes(string notes)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = notes,
                CallType = "HubCall",
                MethodName = "SendNotes"
            });
        }

        /// <summary>
        /// Raises exactly the same SendNotes call as SendNotes, with no check of the paused state.
        /// </summary>
        public async Task SendPausedNotes(string notes)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = notes,
                CallType = "HubCall",
                MethodName = "SendNotes"
            });
        }

        /// <summary>
        /// Static, so a subscriber receives learner notes from every instance.
        /// </summary>
        public static event EventHandler<StoreNoteArgs> StoreLearnerNote;
        private void OnStoreLearnerNote(string Note)
        {
            StoreLearnerNote?.Invoke(this, new StoreNoteArgs(Note));
        }

        /// <summary>
        /// Learner notes are stored only outside INSTRUCTOR mode; in that mode the note is dropped
        /// and no event is raised.
        /// </summary>
        public async Task AddNote(string note)
        {
            if (ASLControl.Mode != ASLControl.AslRunMode.INSTRUCTOR)
            {
                OnStoreLearnerNote(note);
            }
        }

        /// <summary>
        /// Raises two events in a fixed order: first the vitals snapshot kept in
        /// PeripheralHelper.TruMonitorValsOnDisconnected, then the refresh flag.
        /// </summary>
        public async Task SendStorageClearRequest(bool doRefresh)
        {
            //Store the current vitals
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = PeripheralHelper.TruMonitorValsOnDisconnected,
                CallType = "HubCall",
                MethodName = "SendVitalsValues"
            });

            //Update the refresh flag if true, emitting it downstream
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = doRefresh,
                CallType = "HubCall",
                MethodName = "SendStorageClearRequest"
            });
        }

        /// <summary>
        /// Fires at most once per setting of PeripheralHelper.IsServerStarted. The flag is cleared
        /// before the event is raised, so repeated calls do nothing until it is set to true again.
        /// </summary>
        public async Task SendServerStarted(bool doRefresh)
        {
            if (PeripheralHelper.IsServerStarted)
            {
                PeripheralHelper.IsServerStarted = false;
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = doRefresh,
                    CallType = "HubCall",
                    MethodName = "SendServerStarted"
                });
            }
        }

        /// <summary>
        /// The first test reduces to: live (SIMULATING, or SIMULATIONSTARTED outside INSTRUCTOR
        /// mode) or PAUSED. In that case the stored vitals, images, labs and notes are replayed,
        /// followed by a paused notice when paused. In any other state nothing is replayed, and
        /// only refresh or stopped signals can be sent.
        /// </summary>
        public async Task SendLatestDetailsToClient()
        {
            if (!(ASLControl.State != ASLControl.AslStateEnum.SIMULATING
                && (ASLControl.State != ASLControl.AslStateEnum.SIMULATIONSTARTED || ASLControl.Mode == ASLControl.AslRunMode.INSTRUCTOR))
                || ASLControl.State == ASLControl.AslStateEnum.PAUSED)
            {
                //Emit the current state of things
                await ResendVitals();
                await ResendImages();
                await ResendLabs();
                await ResendInstructorNotes();

                if (ASLControl.State == ASLControl.AslStateEnum.PAUSED)
                {
                    await SendSimulationPaused(true);
                }
            }
            else
            {
                // The first call in a non-live state marks the monitor connected and always sends
                // SendRefreshUIRequest. It sends false and clears the flag when a stop was
                // pending, and true otherwise.
                if (!PeripheralHelper.IsPMConnectedAlready)
                {
                    PeripheralHelper.IsPMConnectedAlready = true;
                    if (PeripheralHelper.IsSimulationStopped)
                    {
                        PeripheralHelper.IsSimulationStopped = false;
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            Data = false,
                            CallType = "HubCall",
                            MethodName = "SendRefreshUIRequest"
                        });
                    }
                    else
                    {
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            Data = true,
                            CallType = "HubCall",
                            MethodName = "SendRefreshUIRequest"
                        });
                    }
                }
                else
                {
                    // Once connected, a pending stop sends a false refresh and clears its flag.
                    // Otherwise, a set IsSimulationStoppedStatusUI sends SendSimulationStopped
                    // with no data and is left set, so that signal repeats on every such call.
                    if (PeripheralHelper.IsSimulationStopped)
                    {
                        PeripheralHelper.IsSimulationStopped = false;
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            Data = false,
                            CallType = "HubCall",
                            MethodName = "SendRefreshUIRequest"
                        });
                    }
                    else if (PeripheralHelper.IsSimulationStoppedStatusUI)
                    {
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                        {
                            CallType = "HubCall",
                            MethodName = "SendSimulationStopped"
                        });
                    }
                }

            }
        }
        /// <summary>
        /// Replays the vitals snapshot as an object, as SetAllParameters sends it, whereas images
        /// and labs are replayed as JSON strings.
        /// </summary>
        private async Task ResendVitals()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = PeripheralHelper.LatestTruMonitorVals,
                CallType = "HubCall",
                MethodName = "SendVitalsValues"
            });
        }

        /// <summary>
        /// A null PeripheralHelper.LatestImages serialises to the text "null" rather than throwing.
        /// </summary>
        private async Task ResendImages()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = JsonConvert.SerializeObject(PeripheralHelper.LatestImages),
                CallType = "HubCall",
                MethodName = "SendImageDetails"
            });
        }

        /// <summary>
        /// Serialises the stored model at send time. It reflects any change made to
        /// CurrentInvestigations after SetAllLabs, since both refer to the same object.
        /// </summary>
        private async Task ResendLabs()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = JsonConvert.SerializeObject(PeripheralHelper.LatestInvestigations),
                CallType = "HubCall",
                MethodName = "SendLabDetails"
            });
        }

        private async Task ResendInstructorNotes()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = PeripheralHelper.LatestInstructorNotes,
                CallType = "HubCall",
                MethodName = "SendNotes"
            });
        }

        /// <summary>
        /// Sent in any state; SendLatestDetailsToClient calls it with true after replaying a paused
        /// session.
        /// </summary>
        public async Task SendSimulationPaused(bool isPaused)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = isPaused,
                CallType = "HubCall",
                MethodName = "SendSimulationPaused"
            });
        }
        /// <summary>
        /// Passes the message through unchanged, in every state.
        /// </summary>
        public async Task SendDisconnectMessageVV(string message)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = message,
                CallType = "HubCall",
                MethodName = "SendDisconnectMessageVV"
            });
        }
        public async Task UpdateVitals(string name, string value)
        {
            if(PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == name) == null)
            {
                // A parameter new to the snapshot starts with transition time 0 and no units.
                // AddRanges then resets the limits of every parameter present, not only the new
                // one.
                PeripheralHelper.LatestTruMonitorVals.parameters.Add(new ParameterData(name, Convert.ToDouble(value), 0));
                await AddRanges(PeripheralHelper.LatestTruMonitorVals);
            }
            else
            {
                // An existing parameter keeps its limits, units and transition time; only its
                // value changes.
                PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == name)!.value = Convert.ToDouble(value);
            }

            // Changing either BP half recomputes the map stored on both halves. A half not yet in
            // the snapshot counts as 0, so systolic 120 with no diastolic gives a map of 40.
            if (name.Equals("systolic") || name.Equals("diastolic"))
            {
                double systolic = 0;
                double diastolic = 0;

                if (PeripheralHelper.LatestTruMonitorVals.parameters.Any(x => x.type == "systolic"))
                    systolic = (double)PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == "systolic")!.value!;
                if (PeripheralHelper.LatestTruMonitorVals.parameters.Any(x => x.type == "diastolic"))
                    diastolic = (double)PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == "diastolic")!.value!;
                var map = CalculateMap(systolic, diastolic);

                if (PeripheralHelper.LatestTruMonitorVals.parameters.Any(x => x.type == "systolic"))
                    PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == "systolic")!.map = map;
                if (PeripheralHelper.LatestTruMonitorVals.parameters.Any(x => x.type == "diastolic"))
                    PeripheralHelper.LatestTruMonitorVals.parameters.SingleOrDefault(x => x.type == "diastolic")!.map = map;

            }

            Console.WriteLine("Setting PM param " + name + " to " + value);

            //Make it visible
            var wfName = name;
            // Maps a parameter to the name of its display entry: heartRate to ecg, systolic and
            // diastolic to bp, and every other name, such as spo2, rr or temp, to itself.
            switch (name)
            {
                case "heartRate":
                    wfName = "ecg"; break;
                case "systolic":
                case "diastolic":
                    wfName = "bp"; break;
                default:
                    wfName = name; break;
            }
            // The display entry must exist. SetAllParameters adds one for ecg, bp, spo2, etco2, rr
            // and temp, and any other name throws here, outside the try, after the value has
            // already been stored.
            PeripheralHelper.LatestTruMonitorVals.visibilities.SingleOrDefault(x => x.type == wfName)!.visible = true;

            //Update the data model for the misc waveform
            //Just send the full truMon data back for now, to update the waveforms
            //Please only call this if PM is connected
            try
            {
                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING
                    || (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.INSTRUCTOR))
                {
                    //Update the waveform description if it has been hidden
                    var waveform = PeripheralHelper.LatestTruMonitorVals.waveforms.FirstOrDefault(x => x.type == wfName);

                    // A hidden trace, one with a null id, is re-enabled with option id 0 before
                    // sending; rr and temp have no waveform entry, so this step is skipped for
                    // them. UpdateWaveform sends the snapshot itself while live, so this path
                    // raises SendVitalsValues twice. If no option has id 0, UpdateWaveform throws,
                    // the catch below logs it, and the send that follows is skipped.
                    if (waveform != null && !waveform!.waveformId.HasValue)
                        await UpdateWaveform(wfName, "0");

                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                    {
                        Data = PeripheralHelper.LatestTruMonitorVals,
                        CallType = "HubCall",
                        MethodName = "SendVitalsValues"
                    });
                    waveform = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error setting vitals on Patient Monitor " + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces every stored image of the given type with one new entry, which may carry a null
        /// file name. The full list is sent only while live; in other states the change is just
        /// stored, for ResendImages to pick up. After SetAllImages has run, the stored list is the
        /// same object as CurrentInvestigations.images, so that list changes too.
        /// </summary>
        public async Task UpdateImage(string imageType, string fileName = null)
        {
            PeripheralHelper.LatestImages.RemoveAll(x => x.type == imageType);
            PeripheralHelper.LatestImages.Add(new TruMonImageNoDesc() { type = imageType, temporaryImageFileName = fileName });
            var imageDetails = JsonConvert.SerializeObject(PeripheralHelper.LatestImages);
            
            //Don't send these if instructor mode
            if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING
                    || (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.INSTRUCTOR))
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = imageDetails,
                    CallType = "HubCall",
                    MethodName = "SendImageDetails"
                });
            }
        }

        /// <summary>
        /// Selects a trace for one waveform type in the stored snapshot and reloads its CSV. An id
        /// of "-1" hides the trace: the id becomes null and no option is looked up, so the path
        /// ends in ".csv", and with no such file the trace text becomes empty. Any other id must
        /// exist in that type's option list, or the description lookup throws after the id has
        /// already been written.
        /// </summary>
        public async Task UpdateWaveform(string type, string id)
        {
            //Update the data model for the waveform to hidden
            var waveformOptions = PeripheralHelper.WaveformOptions;
            // Convert.ToInt32 throws on text that is not a whole number, before the snapshot is
            // touched.
            int wid = Convert.ToInt32(id);

            if(wid == -1)
            {
                // The type must match an existing waveform entry (ecg, bp, spo2 or etco2, as
                // written by SetAllParameters), or the null-forgiving access throws.
                PeripheralHelper.LatestTruMonitorVals.waveforms.SingleOrDefault(x => x.type == type)!.waveformId = null;
            }
            else
            {
                PeripheralHelper.LatestTruMonitorVals.waveforms.SingleOrDefault(x => x.type == type)!.waveformId = wid;
            }
            
            //Send the description value as well
            
            //Normalise the directory name
            int indexOfBin = dir.IndexOf("bin");
            // Same one-time trim of dir as in SetAllParameters; whichever method runs first
            // shortens the shared field.
            if (indexOfBin >= 0)
                dir = dir.Remove(indexOfBin);

            string validDescription = "";
            string fname = "";
            string waveformJSON = "";

            if(wid != -1)
            {
                switch (type)
                {
                    case "ecg":
                        // A type outside these four leaves fname empty, so the file name is
                        // just ".csv" and the trace stays empty.
                        fname = waveformOptions.ecg.SingleOrDefault(x => x.waveformId == wid)!.description;
                        break;
                    case "bp":
                        fname = waveformOptions.bp.SingleOrDefault(x => x.waveformId == wid)!.description;
                        break;
                    case "etco2":
                        fname = waveformOptions.etco2.SingleOrDefault(x => x.waveformId == wid)!.description;
                        break;
                    case "spo2":
                        fname = waveformOptions.spo2.SingleOrDefault(x => x.waveformId == wid)!.description;
                        break;
                }

                //Remove any characters that cannot be used for the CSV filename ('/', '\', etc.)
                validDescription = CheckAndReplaceSpecialCharacters(fname);
            }

            // The folder is the type itself, so for a bp description "A/B" the file looked up is
            // WaveformData\bp\A-B.csv under the trimmed base.
            var fullpath = System.IO.Path.Combine(dir, "wwwroot", "images", "TruMonitor", "WaveformData", type, validDescription + ".csv");

            // When the file is absent, the trace is cleared to an empty string while the id set
            // above stays.
            if (System.IO.File.Exists(fullpath))
            {
                String line = string.Empty;
                System.IO.StreamReader file = new System.IO.StreamReader(fullpath);
                List<string[]> csv = new List<string[]>();
                while ((line = file.ReadLine()) != null)
                {
                    csv.Add(line.Split(','));
                }
                waveformJSON = Newtonsoft.Json.JsonConvert.SerializeObject(csv);
                Console.WriteLine("Updating " + type + " waveform");
            }

            // The trace JSON is written to the entry's description field and replaces the previous
            // trace, even when the new one is empty.
            PeripheralHelper.LatestTruMonitorVals.waveforms.SingleOrDefault(x => x.type == type)!.description = waveformJSON;

            //Send to engine

            //Just send the full truMon data back for now, to update the waveforms
            //Please only call this if PM is connected
            try
            {
                // Same live test as in UpdateVitals and UpdateImage. Outside it the change is only
                // stored, and ResendVitals sends it later.
                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING
                    || (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.INSTRUCTOR))
                {
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                    {
                        Data = PeripheralHelper.LatestTruMonitorVals,
                        CallType = "HubCall",
                        MethodName = "SendVitalsValues"
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating waveform on Patient Monitor " + ex.ToString());
            }
        }

        /// <summary>
        /// Always sends true, unlike the refresh requests from SendLatestDetailsToClient, which
        /// send false after a stop.
        /// </summary>
        public async Task SendRefreshUIRequest()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = true,
                CallType = "HubCall",
                MethodName = "SendRefreshUIRequest"
            });
        }

        /// <summary>
        /// Sends the snapshot kept for the disconnected case, with the caller's type text as Data2,
        /// in every state.
        /// </summary>
        public async Task UpdateRespiSimUI(string type)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = PeripheralHelper.TruMonitorValsOnDisconnected,
                Data2 = type,
                CallType = "HubCall",
                MethodName = "UpdateRespiSimUI"
            });
        }

        public async Task<bool> ValidateFeatureAsync(int featureSetId, int featureId)
        {
            return true;
        }

        public async Task<int> DisplayLicenseManager()
        {
            return 1;
        }
    }
}

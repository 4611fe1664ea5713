/*
 * Holds the active lung model and patient type for a simulation session and relays changes to
 * connected clients through the static OnDataReceived event, tagging each event with a hub method
 * name such as SendVR3 or SendActiveLungModel. Setting ActiveLungModel resolves its patient type,
 * which pushes new ranges, rounding and resistance offsets into the lung-model and
 * spontaneous-breath controls. The constructor subscribes to manikin-connection, VR3-upload,
 * breath-profile and device lung-data events; each new breath count from the device updates
 * BreathFileNum. While coughing, every breath change checks whether the target breath has been
 * reached, and if so restores the pre-cough model and reapplies stored parameter values.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Helper;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils
{
    public class Helper
    {
        private readonly LungModelControl _lungModelControl;
        private readonly SpontBreathControl _spontBreathControl;
        private readonly SettingsControl _settingsControl;

        public delegate void SendActiveLungModelToClient(LungModel activeLungModel);
        public event SendActiveLungModelToClient OnSendActiveLungModel;

        private LungModel _activeLungModel;
        /// <summary>
        /// Model restored by CheckIfCoughComplete once the cough breath is reached; it must be set
        /// before coughing starts, because the restore assigns it to ActiveLungModel, whose setter
        /// reads value.PatientType and so cannot take null.
        /// </summary>
        private LungModel _preCoughLungModel;

        public List<PatientTypes> PatientTypes { get; set; }
        public int TimePerChange { get; set; }
        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
        /// <summary>
        /// Set when ActivePatientType changes, so the next CurrModelValidated assignment recomputes
        /// resistance offsets even if the validated flag itself is unchanged; cleared once that
        /// happens.
        /// </summary>
        private bool _patientTypeChanged = false;

        public static double RateMin { get; set; }
        public static double RateMax { get; set; }

        public static bool IsApneaEnabled { get; set; } = false;
        public static bool IsCPREnabled { get; set; } = false;

        public static int CprTime { get; set; } = 120;
        public static int ChangeOver { get; set; } = 1;

        public static double DepthMin { get; set; } = 51;
        public static double DepthMax { get; set; } = 63;

        public static float DisplayAvgCPRDepth { get; set; }
        public static int DisplayAvgCPRFrequency { get; set; }

        /// <summary>
        /// Supplies the Pulse engine that UpdateVr3ForClient sends each new patient action to.
        /// </summary>
        private readonly PeripheralControl _virtualVentilatorControl;
     

        private double pauseTime;
        private string _activePatientType;
        private bool _currModelValidated;
        private double _coughSetBreath;

        /// <summary>
        /// SendCPRUnitToPatientMonitor has a parameter with this same name, so that method sends
        /// its argument and never reads this field.
        /// </summary>
        public static bool UnitCm = false;
        /// <summary>
        /// Payload for StoreLungModel: the current lung-model and spontaneous-breath data as given,
        /// plus a LungModelDTO built from the active LungModel when the args are created.
        /// </summary>
        public class StoreLungModelEventArgs
        {
            public LungModelData lungModel;
            public SpontBreathData spontBreath;
            public AltaLor.SDK.DTO.LungModelDTO lungModelInfo;

            public StoreLungModelEventArgs(LungModelData currLungModel, SpontBreathData currSpontBreath, LungModel lungModelIn)
            {
                lungModel = currLungModel;
                spontBreath = currSpontBreath;
                lungModelInfo = new AltaLor.SDK.DTO.LungModelDTO(lungModelIn);
            }
        }

        public double PauseTime
        {
            get => pauseTime;
            set => pauseTime = value;
        }

        /// <summary>
        /// Only a different value does any work: it marks the type as changed and has both controls
        /// recompute ranges and rounding for it. Assigning the same string leaves ranges and
        /// offsets untouched.
        /// </summary>
        public string ActivePatientType
        {
            get => _activePatientType;
            set
            {
                if (value != _activePatientType)
                {
                    _patientTypeChanged = true;
                    _activePatientType = value;
                    _lungModelControl.UpdateRangesAndRounding(value);
                    _spontBreathControl.UpdateRangesAndRounding(value);
                }
            }
        }

        /// <summary>
        /// Offsets are recomputed when the flag flips or when the patient type changed since the
        /// last call. For example, moving from one type to another with both models validated still
        /// calls UpdateResOffsets, because _patientTypeChanged is true. ActivePatientType has to be
        /// assigned first, as the ActiveLungModel setter does.
        /// </summary>
        public bool CurrModelValidated
        {
            get => _currModelValidated;
            set
            {
                if (_currModelValidated != value || _patientTypeChanged)
                {
                    _currModelValidated = value;
                    _lungModelControl.UpdateResOffsets(_currModelValidated, _activePatientType);
                    _patientTypeChanged = false;
                }
            }
        }
        /// <summary>
        /// The model is stored before its patient type is resolved, so getters see the new model
        /// during the range updates; clients are notified only after both derived settings are
        /// applied. A null value throws on the PatientType check.
        /// </summary>
        public LungModel ActiveLungModel
        {
            get => _activeLungModel;
            set
            {
                _activeLungModel = value;
                // With no PatientType attached, it is looked up by id in PatientTypes. Single
                // throws if PatientTypes is null or holds no match or more than one match. On this
                // path the active type and validation state are updated from the type found.
                if (value.PatientType == null)
                {
                    value.PatientType = PatientTypes.Single(x => value.PatientTypeId == x.PatientTypeId);
                    ActivePatientType = value.PatientType.Type;
                    CurrModelValidated = value.Validated;
                }
                else
                {
                    ActivePatientType = value.PatientType.Type;
                    CurrModelValidated = value.Validated;
                }
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = _activeLungModel,
                    CallType = "HubCall",
                    MethodName = "SendActiveLungModel"
                });
            }
        }

        public LungModel PreCoughLungModel
        {
            get => _preCoughLungModel;
            set
            {
                _preCoughLungModel = value;
            }
        }

        public Guid ActiveLungModelId { get; set; }
        public List<LungModelParameters> ActiveParams { get; set; }


        /// <summary>
        /// Any assignment, true or false, sets the target to one past the current breath. For
        /// example, setting it at breath 40 makes CheckIfCoughComplete act once BreathFileNum
        /// reaches 41.
        /// </summary>
        public bool Coughing
        {
            get => _coughing;
            set
            {
                _coughing = value;
                _coughSetBreath = BreathFileNum + 1;
                Console.WriteLine("Current breath: " + BreathFileNum);
                Console.WriteLine("Coughing on breath " + (BreathFileNum + 1));

            }
        }
        private double _breathFileNum;

        private bool _coughing = false;
        /// <summary>
        /// Each assignment raises the static NewBreath with this instance as sender, then checks
        /// cough completion while coughing. The constructor's device handler assigns only when the
        /// count differs, so repeated samples of one breath do not fire NewBreath again.
        /// </summary>
        public double BreathFileNum
        {
            get => _breathFileNum;
            set
            {
                _breathFileNum = value;
                NewBreath?.Invoke(this, null);
                if (_coughing)
                {
                    CheckIfCoughComplete();
                }
            }
        }
        public event EventHandler RawDataReady;
        public event EventHandler CoughComplete;
        public event EventHandler PatientTypeChanged;
        public static event EventHandler NewBreath;

        /// <summary>
        /// Static, so subscribers receive stores from every Helper instance; raised only from
        /// VR3Uploaded through OnStoreLungModel.
        /// </summary>
        public static event EventHandler<StoreLungModelEventArgs> StoreLungModel;

        /// <summary>
        /// Each instance adds its own handlers to these static publishers, which then keep the
        /// instance reachable for as long as the handlers stay attached.
        /// </summary>
        public Helper(LungModelControl lungModelControl, SpontBreathControl spontBreathControl, SettingsControl settingsControl, PeripheralControl peripheralControl)
        {
            _lungModelControl = lungModelControl;
            _spontBreathControl = spontBreathControl;
            _settingsControl = settingsControl;
            _virtualVentilatorControl = peripheralControl;

            TimePerChange = 0;

            // Setup Handlers
            // Monitor Isl connected
            SettingsControl.ManikinConnectedChanged += ManikinConnectedChanged;

            TimePerChange = 0;

            Vr3Helper.VR3Uploaded += VR3Uploaded;
            BreathEffortHandler.NewBreathProfile += BreathEffortHandler_NewBreathProfile;
            // Each new breath count in the device's data is a new breath.
            ASLControl.localDevice.OnNewLungData += modelAndData =>
            {
                if (modelAndData.Data.BreathCount != BreathFileNum)
                    BreathFileNum = modelAndData.Data.BreathCount;
            };
        }

        /// <summary>
        /// Reapplies the resistance offset for the active patient type using the new connection
        /// state, then sends the current VR3 data and the connection flag to clients.
        /// </summary>
        private void ManikinConnectedChanged(object sender, EventArgs e)
        {
            _lungModelControl.SetResistanceOffset(_activePatientType, _settingsControl.CurrentSettings.ManikinConnected);
            UpdateVr3ForClient();
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = _settingsControl.CurrentSettings.ManikinConnected,
                CallType = "HubCall",
                MethodName = "SendManikinConnected"
            });
        }

        /// <summary>
        /// Forwards the static pressure profile to clients whenever BreathEffortHandler reports a
        /// new one.
        /// </summary>
        private async void BreathEffortHandler_NewBreathProfile(object sender, EventArgs e)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = BreathEffortHandler.PressureProfile,
                CallType = "HubCall",
                MethodName = "SendBreathProfile"
            });
        }

        /// <summary>
        /// Clients receive the uploaded values first; the model is then stored only while
        /// simulating in a run mode other than MONITOR.
        /// </summary>
        private async void VR3Uploaded(object sender, EventArgs e)
        {
             await UpdateVr3ForClient();
            if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING && ASLControl.Mode != ASLControl.AslRunMode.MONITOR)
            {
                OnStoreLungModel(_lungModelControl.CurrentLungModel, _spontBreathControl.CurrentSpontBreath, ActiveLungModel);
            }
        }

        private void OnStoreLungModel(LungModelData currLungModel, SpontBreathData currSpontBreath, LungModel lungModelIn)
        {
            StoreLungModel?.Invoke(this, new StoreLungModelEventArgs(currLungModel, currSpontBreath, lungModelIn));
        }

        public async void CheckIfCoughComplete()
        {
            // ActiveLungModel is swapped to the pre-cough model early, so if a new breath arrives
            // during the awaits below, before _coughing is cleared, the Name check blocks a second
            // run.
            if (BreathFileNum >= _coughSetBreath && ActiveLungModel.Name == "Cough")
            {
                Console.WriteLine("Cough complete!");
                // Update lung model before sending back
                ActiveLungModel = _preCoughLungModel;
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = ActiveLungModel,
                    CallType = "HubCall",
                    MethodName = "SendActiveLungModel"
                });
                // The three reloads run between BeginSet and EndSet, and only after that is the
                // whole VR3 rebuilt from the restored model's parameters and sent to clients.
                Vr3Helper.BeginSet();
                _lungModelControl.ReloadLungModel();
                _spontBreathControl.ReloadSpontBreath();
                BreathEffortHandler.UpdateBreathProfile();
                Vr3Helper.EndSet();

                Vr3Helper.UpdateWholeVR3(ActiveLungModel.LungModelParameters.ToList());
                await UpdateVr3ForClient();
                // Each spontaneous-breath parameter's LastValue is written back into both the lung
                // model and the control; _coughing is still true at this point and is passed
                // along.
                foreach (SpontBreathData.SpontBreathParam spontLastVal in _spontBreathControl.CurrentSpontBreath.SpontBreath)
                {
                    _spontBreathControl.UpdateLungModel(spontLastVal.Name, spontLastVal.LastValue);
                    await _spontBreathControl.SetParam(spontLastVal.Name, spontLastVal.LastValue, _coughing);
                }
                foreach (LungModelData.LungModelParam lungLastVal in _lungModelControl.CurrentLungModel.LungModel)
                {
                    await _lungModelControl.SetParam(lungLastVal.Name, lungLastVal.LastValue);
                }
                // Randoms are reloaded only after every stored value is back in place, and the
                // cough flag is cleared last.
                _lungModelControl.ReloadLungModelRandoms();
                _spontBreathControl.ReloadSpontBreathRandoms();
                _coughing = false;
            }
        }

        /// <summary>
        /// Sends the current lung-model and spontaneous-breath data to clients, then builds a
        /// patient action from the same pair for the Pulse engine. It contains no await, so the
        /// returned Task is already complete when the method returns.
        /// </summary>
        public async Task UpdateVr3ForClient()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = _lungModelControl.CurrentLungModel,
                Data2 = _spontBreathControl.CurrentSpontBreath,
                CallType = "HubCall",
                MethodName = "SendVR3"
            });

            var patientAction = PulseHelper.ExtractPatientActionForPulse.BuildPatientActionDTO(_lungModelControl.CurrentLungModel, _spontBreathControl.CurrentSpontBreath);
            _virtualVentilatorControl.Pulse.UserNewPatientAction(patientAction);
        }
        public void IsVisibleInPM(bool visible)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = visible,
                CallType = "HubCall",
                MethodName = "SendIsVisibleInPM"
            });
        }

        /// <summary>
        /// Like the other Send methods, this wraps its arguments as Data and Data2 under a fixed
        /// hub method name; nothing is sent when no handler is attached to OnDataReceived.
        /// </summary>
        public void SendCPRRateToPatientMonitor(double CPRRate, string CPRColor)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = CPRRate,
                Data2 = CPRColor,
                CallType = "HubCall",
                MethodName = "SendCPRRateToPatientMonitor"
            });
        }

        public void SendCPRDepthToPatientMonitor(double CPRDepth, string CPRColor)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = CPRDepth,
                Data2 = CPRColor,
                CallType = "HubCall",
                MethodName = "SendCPRDepthToPatientMonitor"
            });
        }

        public void SendCPRTimerCounterToPatientMonitor(int cprTimerCounter)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = cprTimerCounter,
                CallType = "HubCall",
                MethodName = "SendCPRTimerCounterToPatientMonitor"
            });
        }

        public void SendCPRUnitToPatientMonitor(bool UnitCm)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = UnitCm,
                CallType = "HubCall",
                MethodName = "SendCPRUnitToPatientMonitor"
            });
        }

        public void SendAvgCRPValuesToPatientMonitor(double displayAvgCPRDepth, int displayAvgCPRFrequency)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = displayAvgCPRDepth,
                Data2 = displayAvgCPRFrequency,
                CallType = "HubCall",
                MethodName = "SendAvgCRPValuesToPatientMonitor"
            });
        }
    }
}

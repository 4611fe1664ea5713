/*
 * Runs a scenario of linked patient conditions on the simulator. Activating a condition pushes its
 * lung model, vitals, investigations, notes and sound playlists to the lung model, transition,
 * TruMonitor and peripheral controls, then raises static events so listeners can update clients
 * and store results. A condition's default connection arms the single-shot _conditionTimer; when
 * it fires, GoToCondition either asks listeners through OnDataReceived to move to the target
 * condition or ends the scenario. Handlers wired in the constructor tie this flow to simulator
 * start, pause, resume and stop, and to the end of a smooth transition. On pause the controls
 * store their state and randomizations are copied, and ActivateConditionNowAfterResuming writes
 * them back on resume.
 */
using AltaLor.SDK;
using static AltaLor.SDK.DataModels.LungModelData;
using static AltaLor.SDK.DataModels.SpontBreathData;
using AltaLor.SDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using System.Timers;
using AltaLor.SDK.DTO;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.FunctionClasses
{
    public class ScenarioControl
    {

        #region Private members
        private Models.Scenarios _currentScenario;
        private ScenarioInformation _currentScenarioInfo;
        private Patients _currentPatient;
        private PatientConditions _currentCondition;
        private Guid? _tempScenarioId = null;
        private Guid _currentScenarioId;
        private readonly SoundControl _respiscopeControl;
        private readonly LungModelControl _lungModelControl;
        private readonly SpontBreathControl _spontBreathControl;
        private readonly Helper _helper;
        private readonly PeripheralHandler _peripheralControl;
        private readonly ASLControl _aslControl;
        private readonly TransitionControl _transitionControl;
        private readonly SettingsControl _settingsControl;
        private readonly RandomizationControl _randomizationControl;
        private readonly TrendingControl _trendingControl;
        private readonly TruMonitorControl _truMonitorControl;
        /// <summary>
        /// Single-shot timer (AutoReset false) that calls GoToCondition once each time it is armed;
        /// Elapsed is raised on a thread-pool thread, so the handler can run alongside the code
        /// that armed it.
        /// </summary>
        private System.Timers.Timer _conditionTimer;
        /// <summary>
        /// Interval in milliseconds, taken from StartTimer's period in seconds times 1000.
        /// </summary>
        private double _timerLength;
        /// <summary>
        /// Condition that was active when the simulator paused; ASLControl_SimResumed reapplies it.
        /// </summary>
        private PatientConditions _pausedCondition;
        /// <summary>
        /// Target of the armed timer; null means the timer's expiry ends the scenario instead of
        /// moving to another condition.
        /// </summary>
        private Guid? _timerTargetCondition;
        /// <summary>
        /// Static, so every ScenarioControl shares it; set when the simulator starts and cleared by
        /// EndScenario before the simulator is stopped.
        /// </summary>
        static public bool IsSimStarted;
        private double _timesChecked;
        /// <summary>
        /// Copied from the default connection's ImmediateTransition and sent as Data2 when the
        /// timer fires, so the listener can decide how to activate the target.
        /// </summary>
        private bool _immediateTargetActivation;
        /// <summary>
        /// Lung model objects whose trachea resistances have already been lowered for the manikin.
        /// Reference equality keeps the same object from being adjusted twice, while a separately
        /// loaded copy of the same model counts as new and is adjusted again.
        /// </summary>
        private readonly HashSet<object> _manikinAdjustedLungModels = new(ReferenceEqualityComparer.Instance);

        #endregion

        #region Public members
        public Models.Scenarios CurrentScenario
        {
            get { return _currentScenario; }
            set { _currentScenario = value; }
        }
        public ScenarioInformation CurrentScenarioInformation
        {
            get { return _currentScenario.ScenarioInfo; }
            set { _currentScenarioInfo = value; }
        }

        public Patients CurrentPatient
        {
            get { return _currentScenario.Patient; }
            set { _currentPatient = value; }
        }

        public List<WorksheetFields> Worksheet
        {
            get { return _worksheet; }
            set { _worksheet = value; }
        }
        /// <summary>
        /// Setting a condition also makes its lung model the helper's active one; a null value
        /// throws here because LungModel is read from it.
        /// </summary>
        public PatientConditions CurrentCondition
        {
            get { return _currentCondition; }
            set
            {
                _currentCondition = value;
                _helper.ActiveLungModel = _currentCondition.LungModel;
            }
        }
        public Guid? TempScenarioId
        {
            get { return _tempScenarioId; }
            set { _tempScenarioId = value; }
        }
        public Guid CurrentScenarioId
        {
            get { return _currentScenarioId; }
            set { _currentScenarioId = value; }
        }
        /// <summary>
        /// Ids of learner actions ticked during the run, passed into the condition, info and
        /// scenario DTOs and cleared when a scenario starts; if left null, SimStartedExtented
        /// throws on Count().
        /// </summary>
        public List<Guid> CheckedLearnerActions { get; set; }
        /// <summary>
        /// True from the start of a smooth lung model transition until TransitionCompleted clears
        /// it.
        /// </summary>
        public bool Transitioning { get; set; }

        public List<WorksheetFields> _worksheet = new();
        /// <summary>
        /// Randomizations copied at pause and reapplied, then cleared, on resume.
        /// </summary>
        public List<SpontBreathRand> RandomizedSpontBreathParams = new();
        public List<LungModelRand> RandomizedLungModelParams = new();

        #endregion

        #region EventArgs

        public class StoreNoteArgs : EventArgs
        {
            public string Note;

            public StoreNoteArgs(string note)
            {
                Note = note;
            }
        }

        /// <summary>
        /// Every event here is static, so its subscribers receive it from every instance of this
        /// class.
        /// </summary>
        public static event EventHandler<StoreNoteArgs> StoreNote;

        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;

        public static event EventHandler<StorePatientConditionArgs> StorePatientCondition;

        public static event EventHandler<StoreScenarioArgs> StoreScenario;

        public static event EventHandler<StoreLearnerActionArgs> StoreLearnerAction;

        public delegate void SimStartedEvent(SDKSimStartedEventArgs sdkDataReceivedEventArgs);

        public static event SimStartedEvent OnSimStarted;

        #endregion

        /// <summary>
        /// Keeps the collaborating controls and wires the condition timer plus the static simulator
        /// and transition events. Static events hold a reference to this instance for as long as it
        /// stays subscribed.
        /// </summary>
        public ScenarioControl(SoundControl soundControl, LungModelControl lungModelControl, SpontBreathControl spontBreathControl, Helper helper, PeripheralHandler peripheralHelper, ASLControl aSLControl, TransitionControl transitionControl, SettingsControl settingsControl, RandomizationControl randomizationControl, TrendingControl trendingControl, TruMonitorControl truMonitorControl)
        {
            _respiscopeControl = soundControl;
            _lungModelControl = lungModelControl;
            _spontBreathControl = spontBreathControl;
            _helper = helper;
            _peripheralControl = peripheralHelper;
            _aslControl = aSLControl;
            _transitionControl = transitionControl;
            _settingsControl = settingsControl;
            _randomizationControl = randomizationControl;
            _trendingControl = trendingControl;
            _truMonitorControl = truMonitorControl;

            // The timer starts disabled; only StartTimer arms it, and only while the simulator is
            // running.
            _conditionTimer = new System.Timers.Timer();
            _conditionTimer.Elapsed += GoToCondition;
            _conditionTimer.AutoReset = false;
            _conditionTimer.Enabled = false;

            ASLControl.SimPaused += ASLControl_SimPaused;
            ASLControl.SimResumed += ASLControl_SimResumed;
            ASLControl.SimStarted += ASLControl_SimStarted;
            ASLControl.SimStopped += ASLControl_SimStopped;
            TransitionControl.TransitionOver += TransitionCompleted;
        }

        #region Public methods

        public static event EventHandler DiscardDebrief;
        public void OnDiscardDebrief()
        {
            DiscardDebrief?.Invoke(this, EventArgs.Empty);
        }

        private void ASLControl_SimStopped(object sender, EventArgs e)
        {
            // A run that EndScenario already ended is not ended again by its own stop.
            if (IsSimStarted)
                EndScenario();
        }

        /// <summary>
        /// Runs when a smooth transition ends. It clears the finished transitions, then, with a
        /// TruMonitor connected, sends the vitals at once together with the investigations and note
        /// that ActivateCondition held back while transitions were pending. The default
        /// connection's timer is started only here, so its countdown begins after the transition
        /// rather than at activation. Being async void, an exception here does not reach the event
        /// source.
        /// </summary>
        private async void TransitionCompleted(object sender, EventArgs e)
        {
            await _transitionControl.ClearTransitions();
            await _transitionControl.StopTimer();
            Transitioning = false;
            if (PeripheralHelper.TruMonitorConnected)
            {
                await SetVitals(_currentCondition);
                await SetInvestigations(_currentCondition);
                await SendNote(_currentCondition);
            }
            // A default connection whose TimerLength is null throws on .Value.
            PatientConditionConnections? defaultConnection = CurrentCondition.PatientConditionConnections.FirstOrDefault(connection => connection.IsDefault);
            if (defaultConnection != null)
            {
                _immediateTargetActivation = defaultConnection.ImmediateTransition;
                await StartTimer(defaultConnection.TimerLength.Value, defaultConnection.TargetCondition);
            }
            else
            {
                await StopConditionTimer();
            }
        }

        /// <summary>
        /// Only in scenario mode does a start pick the entry condition, the one with phase 1 and
        /// order 1; Single throws if there is none or more than one. The condition is not activated
        /// here but handed to OnSimStarted subscribers as a DbApiCall.
        /// </summary>
        private async void ASLControl_SimStarted(object sender, EventArgs e)
        {
            IsSimStarted = true;
            if (ASLControl.Mode == ASLControl.AslRunMode.Scenario)
            {
                PatientConditions firstCondition = CurrentScenario.PatientConditions.Single(condition => condition.Phase!.PhaseNumber == 1 && condition.OrderInPhase == 1);
                OnSimStarted?.Invoke(new SDKSimStartedEventArgs { Data = firstCondition, CallType = "DbApiCall", MethodName = "SimStarted" });
            }
        }

        /// <summary>
        /// Clears learner actions left from an earlier run and refreshes the clients' view, then
        /// applies the first condition at once. RefreshScenario is not awaited, but it contains no
        /// awaits, so it finishes before ActivateConditionNow begins.
        /// </summary>
        public async void SimStartedExtented(PatientConditions firstCondition)
        {
            if (CheckedLearnerActions.Count() > 0)
            {
                CheckedLearnerActions.Clear();
                RefreshScenario();
            }
            await ActivateConditionNow(firstCondition);
        }

        /// <summary>
        /// Rebuilds the diagram, patient, info and worksheet DTOs from CurrentScenario and sends
        /// them together in one RefreshScenario hub call; justAddedCondition is passed only to the
        /// diagram DTO.
        /// </summary>
        public async Task RefreshScenario(Guid? justAddedCondition = null)
        {
            ScenarioDiagramDTO diagram = new ScenarioDiagramDTO(CurrentScenario, _settingsControl.CurrentPalette, justAddedCondition);
            PatientDTO patient = new PatientDTO(CurrentScenario.Patient);
            ScenarioInfoDTO info = new ScenarioInfoDTO(CurrentScenario, _settingsControl.CurrentPalette, CheckedLearnerActions);
            ScenarioWorksheetDTO worksheet = new ScenarioWorksheetDTO(_worksheet, CurrentScenario.ScenarioInfo, CurrentScenario.Patient);
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = diagram, CallType = "HubCall", MethodName = "RefreshScenario", Patient = patient, WorkSheets = worksheet, Info = info });
        }

        /// <summary>
        /// The returned task is not awaited; failures are logged inside
        /// ActivateConditionNowAfterResuming.
        /// </summary>
        private void ASLControl_SimResumed(object sender, EventArgs e)
        {
            ActivateConditionNowAfterResuming(_pausedCondition);
        }

        /// <summary>
        /// Saves what resume needs. The spont breath and lung model controls store their state,
        /// each active randomization is copied with its amplitude, and the current condition is
        /// kept. These lists grow on every pause and are emptied only by a completed resume.
        /// RandomAmplitude.Value throws for a parameter without an amplitude.
        /// </summary>
        private void ASLControl_SimPaused(object sender, EventArgs e)
        {
            _spontBreathControl.StoreSpontBreath();
            _lungModelControl.StoreLungModel();
            foreach (var param in _randomizationControl.RandomizedSpontBreathParams)
            {
                RandomizedSpontBreathParams.Add(new SpontBreathRand { Module = param.Module, Name = param.Name, Amplitude = param.RandomAmplitude.Value });
            }
            foreach (var param in _randomizationControl.RandomizedLungModelParams)
            {
                RandomizedLungModelParams.Add(new LungModelRand { Module = param.Module, Name = param.Name, Amplitude = param.RandomAmplitude.Value });
            }
            _pausedCondition = CurrentCondition;
            // Stopping discards the remaining countdown; on resume the timer starts again with the
            // connection's full TimerLength.
            _ = StopConditionTimer();

            // Tells the peripherals the simulation is paused; the task is not awaited.
            _ = _peripheralControl._peripheralControl.SendSimulationPaused(true);
        }

        /// <summary>
        /// This function activates the condition instruction. Depending on the transition time, the lung model parameters and vitals are set. If it is set to 0 then the instructions are imiedietly sent to the client as well as to the actual devices.
        /// Otherwise the transition control will make smooth transitions between the values over the specified time.
        /// </summary>
        /// <param name="condition"> The condition that is supposed to be activated </param>
        public async Task<PatientConditionDTO> ActivateCondition(PatientConditions condition)
        {
            // Stays null and is returned as null when any step throws; the error goes to the
            // console and the steps after it are skipped.
            PatientConditionDTO currCondition = null!;
            try
            {
                List<LungModelParameters> parameters = condition.LungModel.LungModelParameters.ToList();
                // With a transition time, values move gradually and the condition timer is only
                // stopped, so TransitionCompleted must arm the next one. With zero, everything is
                // applied at once and the timer is armed here.
                if (condition.TransitionTime != 0)
                {
                    CurrentCondition = condition;
                    _helper.ActiveLungModel = condition.LungModel;
                    _helper.ActiveLungModelId = condition.LungModelId;
                    await StopConditionTimer();
                    await this.SetLungModel(condition, condition.TransitionTime);
                    // Vitals follow the lung model's transition time only when it is at least 15.
                    // For example, 10 makes the vitals jump at once while the lung model moves
                    // over 10, and 20 moves both over 20.
                    int vitalsTransitionTime = condition.TransitionTime;
                    if (vitalsTransitionTime < 15)
                        vitalsTransitionTime = 0;
                    await this.SetVitals(condition, vitalsTransitionTime);
                    if (_transitionControl.Transitions.Count == 0)  // if no vitals are transitioning, if some are (blood, BP) then send after they complete.
                    {
                        await this.SetInvestigations(condition);
                        await this.SendNote(condition);
                    }
                    await this.SetRespiScopePlaylist(condition.RespiScopePlaylist);
                    await this.SetLocalPlaylist(condition.LocalSoundsPlaylist);

                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = condition.LungModel, CallType = "HubCall", MethodName = "SendActiveLungModel" });
                    currCondition = new PatientConditionDTO(condition, _settingsControl.CurrentPalette, _currentScenario, CheckedLearnerActions);
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = currCondition, CallType = "HubCall", MethodName = "SendActiveCondition" });

                    // In lung-model mode the activation is not stored as part of a scenario run.
                    if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                    {
                        OnStorePatientCondition(currCondition);
                    }

                }
                else
                {
                    CurrentCondition = condition;
                    _helper.ActiveLungModel = condition.LungModel;
                    _helper.ActiveLungModelId = condition.LungModelId;
                    await this.SetLungModel(condition);
                    await this.SetVitals(condition);
                    await this.SetInvestigations(condition);
                    await this.SendNote(condition);
                    await this.SetRespiScopePlaylist(condition.RespiScopePlaylist);
                    await this.SetLocalPlaylist(condition.LocalSoundsPlaylist);
                    PatientConditionConnections? defaultConnection = condition.PatientConditionConnections.FirstOrDefault(connection => connection.IsDefault);
                    if (defaultConnection != null)
                    {
                        // The flag is kept even in lung-model mode, where no timer is armed.
                        _immediateTargetActivation = defaultConnection.ImmediateTransition;
                        if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                        {
                            await StartTimer(defaultConnection.TimerLength.Value, defaultConnection.TargetCondition);
                        }
                    }
                    else
                    {
                        await StopConditionTimer();
                    }
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = condition.LungModel, CallType = "HubCall", MethodName = "SendActiveLungModel" });
                    currCondition = new PatientConditionDTO(condition, _settingsControl.CurrentPalette, _currentScenario, CheckedLearnerActions);
                    OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = currCondition, CallType = "HubCall", MethodName = "SendActiveCondition" });

                    if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                    {
                        OnStorePatientCondition(currCondition);
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error activating condition " + condition.PatientConditionId.ToString() + ":" + e.ToString());
            }
            return currCondition;
        }

        /// <summary>
        /// Applies a condition at once and ignores its TransitionTime. Unlike ActivateCondition, it
        /// stores the activation in every mode. It returns null if any step throws.
        /// </summary>
        public async Task<PatientConditionDTO> ActivateConditionNow(PatientConditions condition)
        {
            PatientConditionDTO currCondition = null!;
            try
            {
                List<LungModelParameters> parameters = condition.LungModel.LungModelParameters.ToList();
                CurrentCondition = condition;
                _helper.ActiveLungModel = condition.LungModel;
                _helper.ActiveLungModelId = condition.LungModelId;
                await this.SetLungModel(condition);
                await this.SetVitals(condition);
                await this.SetInvestigations(condition);

                await this.SetRespiScopePlaylist(condition.RespiScopePlaylist);
                await this.SetLocalPlaylist(condition.LocalSoundsPlaylist);
                // The note goes out while simulating, or right after the start except in
                // lung-model mode; otherwise the previous note stays on the devices and
                // LatestInstructorNotes is left unchanged.
                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING || (ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED && ASLControl.Mode != ASLControl.AslRunMode.LungModel))
                {
                    await this.SendNote(condition);
                }
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = condition.LungModel, CallType = "HubCall", MethodName = "SendActiveLungModel" });
                currCondition = new PatientConditionDTO(condition, _settingsControl.CurrentPalette, _currentScenario, CheckedLearnerActions);

                _respiscopeControl.UpdateRespiScopePlaylist(condition.RespiScopePlaylist);

                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = currCondition, CallType = "HubCall", MethodName = "SendActiveCondition" });

                OnStorePatientCondition(currCondition);
                PatientConditionConnections? defaultConnection = condition.PatientConditionConnections.FirstOrDefault(connection => connection.IsDefault);
                if (defaultConnection != null)
                {
                    if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                    {
                        await StartTimer(defaultConnection.TimerLength.Value, defaultConnection.TargetCondition);
                    }

                }
                else
                {
                    await StopConditionTimer();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error activating condition " + condition.PatientConditionId.ToString() + " now: " + e.ToString());
            }
            return currCondition;
        }

        /// <summary>
        /// Resume path. It unpauses the peripherals, reapplies the paused condition in full, then
        /// overwrites it with the values and randomizations kept at pause. The order matters:
        /// SetLungModel removes all randomization and sets the condition's own parameters, which
        /// would otherwise replace the restored state.
        /// </summary>
        public async Task ActivateConditionNowAfterResuming(PatientConditions condition)
        {
            try
            {
                await _peripheralControl._peripheralControl.SendSimulationPaused(false);

                List<LungModelParameters> parameters = condition.LungModel.LungModelParameters.ToList();
                CurrentCondition = condition;
                _helper.ActiveLungModel = condition.LungModel;
                _helper.ActiveLungModelId = condition.LungModelId;
                await this.SetLungModel(condition);
                await this.SetVitals(condition);
                await this.SetInvestigations(condition);

                await this.SetRespiScopePlaylist(condition.RespiScopePlaylist);
                await this.SetLocalPlaylist(condition.LocalSoundsPlaylist);
                // Unlike ActivateConditionNow, lung-model mode does not hold the note back here.
                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING || ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED)
                {
                    await this.SendNote(condition);
                }
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = condition.LungModel, CallType = "HubCall", MethodName = "SendActiveLungModel" });
                PatientConditionDTO currCondition = new PatientConditionDTO(condition, _settingsControl.CurrentPalette, _currentScenario, CheckedLearnerActions);

                _respiscopeControl.UpdateRespiScopePlaylist(condition.RespiScopePlaylist);

                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = currCondition, CallType = "HubCall", MethodName = "SendActiveCondition" });

                PatientConditionConnections? defaultConnection = condition.PatientConditionConnections.FirstOrDefault(connection => connection.IsDefault);
                if (defaultConnection != null)
                {
                    if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                    {
                        await StartTimer(defaultConnection.TimerLength.Value, defaultConnection.TargetCondition);
                    }
                }
                else
                {
                    await StopConditionTimer();
                }

                // Each parameter's LastValue is written after the condition has been applied, so
                // it wins over the value the condition just set.
                foreach (var spontLastVal in _spontBreathControl.CurrentSpontBreath.SpontBreath)
                {
                    await _spontBreathControl.SetParam(spontLastVal.Name, spontLastVal.LastValue, false);
                }

                foreach (var lungLastVal in _lungModelControl.CurrentLungModel.LungModel)
                {
                    await _lungModelControl.SetParam(lungLastVal.Name, lungLastVal.LastValue);
                }

                // Reapplied with a null seed and base value, using only the module, name and
                // amplitude copied at pause.
                foreach (var param in RandomizedSpontBreathParams)
                {
                    await _randomizationControl.SetRandom(param.Module, param.Name, param.Amplitude, null, null, false);
                }
                foreach (var param in RandomizedLungModelParams)
                {
                    await _randomizationControl.SetRandom(param.Module, param.Name, param.Amplitude, null, null, false);
                }
                // Cleared only here; if an earlier step throws, the copies stay and the next pause
                // appends to them.
                RandomizedSpontBreathParams.Clear();
                RandomizedLungModelParams.Clear();

            }
            catch (Exception e)
            {
                Console.WriteLine("Error activating condition " + condition.PatientConditionId.ToString() + " now: " + e.ToString());
            }
        }

        /// <summary>
        /// Stores an already built condition DTO, then arms or stops the condition timer from the
        /// condition's default connection, as at the end of ActivateConditionNow.
        /// </summary>
        public async Task StorePatientConditionTrigger(PatientConditionDTO currCondition, PatientConditions condition)
        {
            OnStorePatientCondition(currCondition);
            PatientConditionConnections? defaultConnection = condition.PatientConditionConnections.FirstOrDefault(connection => connection.IsDefault);
            if (defaultConnection != null)
            {
                if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
                {
                    await StartTimer(defaultConnection.TimerLength.Value, defaultConnection.TargetCondition);
                }
            }
            else
            {
                await StopConditionTimer();
            }
        }

        /// <summary>
        /// Removes the existing randomization and trends first, so only the condition's own
        /// randomization remains. A zero transitionTime applies every parameter at once; any other
        /// value hands the lung model and spont breath parameters to the transition control. Both
        /// paths end by sending the model to the local device.
        /// </summary>
        public async Task SetLungModel(PatientConditions condition, int transitionTime = 0)
        {
            // ConfigureAwait(false) lets the rest of the method continue on a thread-pool thread.
            await _randomizationControl.RemoveAllRandomization().ConfigureAwait(false);
            await _trendingControl.RemoveAllTrends().ConfigureAwait(false);

            if (condition.LungModel.Validated && _settingsControl.ManikinConnected)
            {
                if (condition.LungModel.PatientType.Type == "Adult" && _manikinAdjustedLungModels.Add(condition.LungModel))
                {
                    // For a validated adult model with a manikin connected, 7 is subtracted from
                    // both trachea resistances, once per lung model. The result is written back
                    // into the condition's own parameter list, so it is also what the later steps
                    // send. Single throws if a parameter is missing or appears more than once.
                    // Values are parsed and written with the invariant culture.
                    condition.LungModel.LungModelParameters.Single(x => x.VariableName == "r_trachea_in").Value = (Convert.ToDouble(condition.LungModel.LungModelParameters.Single(x => x.VariableName == "r_trachea_in").Value, System.Globalization.CultureInfo.InvariantCulture) - 7).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    condition.LungModel.LungModelParameters.Single(x => x.VariableName == "r_trachea_out").Value = (Convert.ToDouble(condition.LungModel.LungModelParameters.Single(x => x.VariableName == "r_trachea_out").Value, System.Globalization.CultureInfo.InvariantCulture) - 7).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (transitionTime == 0)
            {
                await _transitionControl.ClearTransitions();
                await _transitionControl.StopTimer();

                // The whole parameter list goes to the VR3 in one call, and the helper gets its
                // own list built by ToList.
                Vr3Helper.UpdateWholeVR3(condition.LungModel.LungModelParameters.ToList());
                _helper.ActiveParams = condition.LungModel.LungModelParameters.ToList();

                foreach (var random in condition.LungModel.LungModelRandomization)
                {
                    await _randomizationControl.SetRandom(random.Module, random.ParameterName, random.RandomAmplitude, random.RandomSeed, random.BaseValue, false).ConfigureAwait(false);
                }

                _helper.ActiveLungModelId = condition.LungModel.LungModelId;
                _helper.ActiveLungModel = condition.LungModel;
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = condition.LungModel, CallType = "HubCall", MethodName = "SendActiveLungModel" });
                await _helper.UpdateVr3ForClient();
            }
            else
            {
                await _transitionControl.ClearTransitions();
                await _transitionControl.StopTimer();
                // Only parameters whose Module is exactly "(lung_model)" or "(spont_breath)" are
                // transitioned; any other module is not sent on this path.
                await _transitionControl.AddLungModelTransitions(condition.LungModel.LungModelParameters
                    .Where(x => x.Module == "(lung_model)")
                    .ToList(), transitionTime);
                await _transitionControl.AddSpontBreathTransitions(condition.LungModel.LungModelParameters
                    .Where(x => x.Module == "(spont_breath)")
                    .ToList(), transitionTime);
                // Randomization is set before StartTransition so that it is in place when the
                // values start moving.
                foreach (var random in condition.LungModel.LungModelRandomization)
                {
                    await _randomizationControl.SetRandom(random.Module, random.ParameterName, random.RandomAmplitude, random.RandomSeed, random.BaseValue, false).ConfigureAwait(false);
                }
                await _transitionControl.StartTransition();
                Transitioning = true;
            }
            ASLControl.localDevice.SetLungModel(condition.LungModel, true);
        }

        /// <summary>
        /// The TruMonitor gets vitals only when connected: all parameters if the condition has a
        /// vitals id, otherwise everything is hidden. The peripheral control always receives the
        /// parameters and waveforms, even when they are null.
        /// </summary>
        public async Task SetVitals(PatientConditions condition, int transitionTime = 0)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                if (condition.VitalsParametersId != null)
                {
                    await _truMonitorControl.SetAllParameters(condition.VitalsParameters!, condition.VitalsWaveforms!, transitionTime);
                }
                else
                {
                    await _truMonitorControl.HideAllParameters();
                }
            }
            await _peripheralControl.SetAllParameters(condition.VitalsParameters!, condition.VitalsWaveforms!, transitionTime);
        }

        /// <summary>
        /// Both the TruMonitor and the peripheral control receive the condition, with no check that
        /// either is connected.
        /// </summary>
        public async Task SetInvestigations(PatientConditions condition)
        {
            await _truMonitorControl.SetInvestigations(condition!);

            await _peripheralControl.SetInvestigations(condition!);
        }

        /// <summary>
        /// The TruMonitor receives non-null notes whenever it is connected. Peripherals receive
        /// them only when they differ from the last notes sent or when none are recorded; with
        /// "Check airway" recorded and the same notes, nothing is resent. The recorded notes are
        /// updated in every case.
        /// </summary>
        public async Task SendNote(PatientConditions condition)
        {
            if (PeripheralHelper.TruMonitorConnected)
            {
                if (condition.StudentNotes != null)
                {
                    await _truMonitorControl.SendNote(condition.StudentNotes);
                }
            }

            if (String.IsNullOrEmpty(PeripheralHelper.LatestInstructorNotes) || PeripheralHelper.LatestInstructorNotes != condition.StudentNotes)
            {
                await _peripheralControl.SendNotes(condition.StudentNotes!);
            }

            PeripheralHelper.LatestInstructorNotes = condition.StudentNotes!;
        }
        /// <summary>
        /// Contains no awaits, so it completes synchronously.
        /// </summary>
        public async Task SetRespiScopePlaylist(string newPlaylist)
        {
            _respiscopeControl.UpdateRespiScopePlaylist(newPlaylist);
        }
        public async Task SetLocalPlaylist(string newPlaylist)
        {
            _respiscopeControl.UpdateLocalPLaylist(newPlaylist);
        }

        private void OnStorePatientCondition(PatientConditionDTO activatedCondition)
        {
            StorePatientCondition?.Invoke(this, new StorePatientConditionArgs(activatedCondition));
        }

        /// <summary>
        /// Start a single use Timer based on a period that was set in the condition.
        /// </summary>
        /// <param name="period"></param>
        /// <param name="targetCondition"></param>
        public async Task StartTimer(int period, Guid? targetCondition)
        {
            // Zero means no timer: the method returns early and leaves any timer already running
            // as it is.
            if (period == 0)
            {
                return;
            }
            // The period is in seconds; for example, 30 becomes 30000 ms.
            _timerLength = period * 1000;
            _timerTargetCondition = targetCondition;
            _timesChecked = 0;

            // Outside a running simulation the length and target are kept, but the timer is not
            // armed.
            if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING || ASLControl.State == ASLControl.AslStateEnum.SIMULATIONSTARTED)
            {
                _conditionTimer.Interval = _timerLength;
                _conditionTimer.AutoReset = false;
                _conditionTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Timer expiry handler. A target condition is looked up in the current scenario and handed
        /// to OnDataReceived as a GoToCondition DbApiCall, together with the immediate-transition
        /// flag; the listener performs the activation. A null target ends the scenario, while an id
        /// not found in the scenario is only logged.
        /// </summary>
        private async void GoToCondition(Object source, ElapsedEventArgs e)
        {
            if (_timerTargetCondition != null)
            {
                Console.WriteLine("TIMER DONE! GO TO " + _timerTargetCondition);

                PatientConditions target = _currentScenario.PatientConditions.FirstOrDefault(con => con.PatientConditionId == _timerTargetCondition)!;
                if (target != null)
                {
                    try
                    {
                        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = target, Data2 = _immediateTargetActivation, CallType = "DbApiCall", MethodName = "GoToCondition" });
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error activating condition after timer expired " + ex.Message + " " + ex.StackTrace);
                    }
                }
                else
                {
                    Console.WriteLine("Could not find target condition in DB");
                }
            }
            else
            {
                Console.WriteLine("TIMER DONE! END SCENARIO");
                await EndScenario();
            }
        }

        /// <summary>
        /// Stops the countdown and ignores a timer that is already disposed; with no awaits, it
        /// completes synchronously.
        /// </summary>
        public async Task StopConditionTimer()
        {
            try
            {
                if (_conditionTimer != null)
                {
                    _conditionTimer.Stop();
                }
            }
            catch (ObjectDisposedException) { };
        }

        /// <summary>
        /// This function stops all devices and timers and sends information to the DB so the results can be looked at later.
        /// </summary>
        public async Task EndScenario()
        {
            // Cleared first, so ASLControl_SimStopped does not end the run again if the stop leads
            // back to it.
            IsSimStarted = false;
            await _truMonitorControl.SendNote("Scenario has now ended.");
            await _peripheralControl.SendNotes("Scenario has now ended.");
            // Outside lung-model mode, the diagram, info and worksheet are sent to StoreScenario
            // listeners before the simulator is stopped.
            if (ASLControl.Mode != ASLControl.AslRunMode.LungModel)
            {
                OnStoreScenario(new ScenarioDiagramDTO(CurrentScenario, _settingsControl.CurrentPalette, null), new ScenarioInfoDTO(CurrentScenario, _settingsControl.CurrentPalette, CheckedLearnerActions), new ScenarioWorksheetDTO(_worksheet, CurrentScenario.ScenarioInfo, CurrentScenario.Patient));
            }
            _aslControl.StopSim();
        }

        private void OnStoreScenario(ScenarioDiagramDTO scenarioDiagram, ScenarioInfoDTO scenarioInfo, ScenarioWorksheetDTO worksheet)
        {
            StoreScenario?.Invoke(this, new StoreScenarioArgs(scenarioDiagram, scenarioInfo, worksheet));
        }

        /// <summary>
        /// Raises StoreLearnerAction with the action id and whether the action was completed.
        /// </summary>
        public void OnStoreLearnerAction(Guid learnerActionId, bool completed)
        {
            StoreLearnerAction?.Invoke(this, new StoreLearnerActionArgs(learnerActionId, completed));
        }

        #endregion

    }
}

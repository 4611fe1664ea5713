/*
 * Connects a breathing-simulator data pipe and a manikin parameter interface to a WPF monitor
 * view. A background thread opens the pipe and registers handlers for filtered waveforms,
 * breath-by-breath values and lung-model and spontaneous-breathing parameters. Each waveform batch
 * is written on the UI dispatcher into a fixed-size ring buffer: the monitor buffer or the
 * equation-of-motion buffer, depending on the selector command. In ISL mode the newest chamber
 * volumes are also packed and written to the manikin. Breath rate is kept in step in both
 * directions between manikin and simulator, with one-shot skip tokens that suppress the echo each
 * write causes. Manikin pneumothorax flags rewrite the lung-model outlet resistance and compliance
 * and save the old values for restoring, and a static registry read decides ISL mode, which gates
 * most of this behaviour.
 */
namespace Plugin_ASLMonitor
{

    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading;
    using System.Linq;
    using Microsoft.Win32;
    using System.Windows;
    using LaerdalSimulatorAPI;
    using PipeConnector;
    using PipeConnector.ClientDataHandler;
    using PipeConnector.ClientDataHandler.Parameter;
    using System.Configuration;
    using ASLFileHandler;
    using System.Text;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Security.Cryptography.X509Certificates;
    using System.Timers;

    // **********************************************************************
    // Class: ASLMonitorViewModel
    // This is the main-class for the ASLMonitor. This class holds all the
    // ViewModel related parts of the ASLMonitor. The logic that takes care of
    // watching the values in the Laerdal Software so that the class can receive
    // the new values when they change, as well as update them when the
    // validation tool updates them.
    // **********************************************************************
    public class ASLMonitorViewModel : INotifyPropertyChanged
    {
        #region ISL Constants

        /// <summary>
        /// Base compliance for a collapsed lung; the pneumothorax handlers multiply it by 20 in ISL
        /// mode, so 200 is written to the side's compliance.
        /// </summary>
        private const double ISL_PNEUMO_COMPLIANCE = 10;
        /// <summary>
        /// Outlet resistance, kept as the string the parameter handler takes, written to the
        /// affected side while a pneumothorax is active.
        /// </summary>
        private const string ISL_PNEUMO_RESISTANCE = "500";
#endregion



        #region Anti-Reflex Wrapper

        /// <summary>
        /// Queues a one-shot skip token, at most once per name: the handler that finds the token
        /// removes it and skips a single run, so calling this twice before that run still skips
        /// only one.
        /// </summary>
        private void OmitNext(string Handler)
        {
            if (!omitNextTELRAVIOUpdate.Contains(Handler)) omitNextTELRAVIOUpdate.Add(Handler);
        }



        /// <summary>
        /// Names of handlers whose next run is skipped. BreathsPerMinute_ValueChanged consumes
        /// "breathsPerMinute_ValueChanged" and UpdateBBBData consumes
        /// "breathsPerMinute_Bounceback"; OmitNext is the only place that adds.
        /// </summary>
        private List<string> omitNextTELRAVIOUpdate = new List<string>();

        #endregion
        // **********************************************************************
        // Public properties of ASLMonitorViewModel
        // **********************************************************************
        #region Public properties

        public int AirwayLungResistanceLeftPercent
        {
            // Reads the manikin app value directly; the backing parameter is only fetched by the
            // constructor in ISL mode.
            get { return airwayLungResistanceLeftPercent.Value; }
            set
            {
                // The write goes to the manikin first, and the log then reads the value back from
                // the parameter rather than using the argument.
                airwayLungResistanceLeftPercent.Value = value;
                OnPropertyChanged("AirwayLeftLungResistance");
                GlobalLogger.Log("AirwayLeft Set", string.Format("{0}", airwayLungResistanceLeftPercent.Value));
            }
        }

        /// <summary>
        /// Right-lung counterpart of the left resistance property; same ISL-only backing parameter
        /// and the same write, notify and log order.
        /// </summary>
        public int AirwayLungResistanceRightPercent
        {
            get { return airwayLungResistanceRightPercent.Value; }
            set
            {
                airwayLungResistanceRightPercent.Value = value;
                OnPropertyChanged("AirwayRightLungResistance");
                GlobalLogger.Log("AirwayRight Set", string.Format("{0}", airwayLungResistanceRightPercent.Value));
            }
        }

        /// <summary>
        /// Lung compliance as a manikin percentage; the backing parameter exists only in ISL mode.
        /// </summary>
        public int LungCompliancePercent
        {
            get { return lungCompliancePercent.Value; }
            set
            {
                lungCompliancePercent.Value = value;
                OnPropertyChanged("LungCompliancePercent");
                GlobalLogger.Log("LungCompliance Set", string.Format("{0}", lungCompliancePercent.Value));

            }
        }

        /// <summary>
        /// Breath rate shown and set on the manikin; the simulator side is kept in step by
        /// BreathsPerMinute_ValueChanged and UpdateBBBData.
        /// </summary>
        public int BreathsPerMinute
        {
            get { return breathsPerMinute.Value; }
            set
            {

                // Every set attempt is logged with the session state, including the ones dropped
                // below.
                GlobalLogger.Log("TEST BR", string.Format("{0} {1}", SessionHandler.State, value));

                // Writes happen only while the session state is 5; in any other state the
                // assignment is dropped, including the 0 and restore writes from the
                // spontaneous-pressure handler.
                if (SessionHandler.State == 5/*Running*/)
                {
                    r.Next(1000);

                    // An unchanged value returns before any token is queued, so no skip token is
                    // left waiting for a change event that will not come.
                    if (breathsPerMinute.Value == value) return;
                    // The manikin raises ValueChanged for this write; the token makes that handler
                    // ignore it, so a rate that came from the simulator is not sent back to it.
                    OmitNext("breathsPerMinute_ValueChanged");

                    // Also makes the next breath-by-breath update skip writing the simulator's
                    // rate back to the manikin, giving the simulator time to report the new rate.
                    OmitNext("breathsPerMinute_Bounceback");
                    breathsPerMinute.Value = value;
                    OnPropertyChanged("BreathsPerMinute");
                }

            }
        }

        /// <summary>
        /// Written only for session states 2 through 6, and only in ISL mode; no skip tokens are
        /// involved because its change handler does nothing.
        /// </summary>
        public int AWBreathsPerMinute
        {
            get { return awbreathsPerMinute.Value; }
            set
            {
                if (SessionHandler.State >= 2 && SessionHandler.State < 7)
                {
                    if (!ISLMODE) return;
                    r.Next(1000);
                    awbreathsPerMinute.Value = value;
                    OnPropertyChanged("AWBreathsPerMinute");
                }

            }
        }

        /// <summary>
        /// The model value is a fraction, shown as a percent: 0.35 becomes 35.
        /// </summary>
        public double AirwayObstructionUpperPercent
        {
            get { return airwayObstructionUpper.Value * 100; }
        }

        /// <summary>
        /// Convert.ToBoolean on the model double is true for any nonzero value, so a partial
        /// pneumothorax also counts as on.
        /// </summary>
        public bool PneumothoraxLeft
        {
            get { return Convert.ToBoolean(pneumothoraxLeft.Value); }
        }

        /// <summary>
        /// Right-side flag, read by SendVolumesX and the right pneumothorax handler; any nonzero
        /// model value is true.
        /// </summary>
        public bool PneumothoraxRight
        {
            get { return Convert.ToBoolean(pneumothoraxRight.Value); }
        }

        /// <summary>
        /// Exposes the model enum's value narrowed to a byte.
        /// </summary>
        public byte BreathingDirection
        {
            get { return (byte)breathingDirection.Value; }
            set { breathingDirection.Value = value; }
        }

        /// <summary>
        /// Nonzero means the manikin detected a mainstem intubation; SendVolumesX then reports the
        /// left lung as empty.
        /// </summary>
        public int RightMainstem
        {
            get { return intubationMistake.Value; }
            set { intubationMistake.Value = value; }
        }
        #endregion



        #region Public events and event handlers
        /// <summary>
        /// Decided by the static constructor from the registry before any instance exists; false
        /// turns off property notifications, ISL parameter lookups, pneumothorax handling and
        /// volume sending.
        /// </summary>
        public static bool ISLMODE = true;

        /// <summary>
        /// Static, so it is shared by every instance; set when the over-pressure box is shown and
        /// cleared by the first monitor sample below warnPressure, allowing one warning per
        /// episode.
        /// </summary>
        private static bool overPressureWarningSent = false;

        /// <summary>
        /// Runs once before first use of the type, so ISLMODE is settled before any instance
        /// constructor reads it.
        /// </summary>
        static ASLMonitorViewModel()
        {
            GetDeviceType();
        }
        
        private static void GetDeviceType()
        {
            // CreateSubKey opens the key with write access or creates it. A missing Mode value
            // defaults to "ISL"; any other string, or a non-string value that the as cast turns
            // into null, selects non-ISL mode.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                var answer = key.GetValue("Mode", "ISL") as string;
                if (answer == "ISL")
                {
                    ISLMODE = true;
                    return;
                }
                ISLMODE = false;
            }

        }
        // This event is fired whenever new data is added to the chart displaying waveforms,
        // specifically. It is used by the graphical helpers to update their visual content 
        // in sync with the new data.
        public event ValuesUpdatedEventHandler ValuesUpdatedEvent;
        // This event is fired whenever a value in the viewmodel has been updated and this viewmodel
        // is bound to the visual display. The user-interface is updated when this event happens.
        public event PropertyChangedEventHandler PropertyChanged;
        // This event is fired whenever the data needs to be updated on the child-view.
        public event PropertyChangedEventHandler ShowAllWaveformsUpdated;

        // **********************************************************************
        // Protected methods
        // This method is used to fire an event and tell listeners that the property
        // has been changed. Used by WPF and visual updates
        // **********************************************************************
        #region Event Protected methods
        private void OnValuesUpdated(EventArgs e)
        {

            // Listeners get a null sender and only learn that a batch arrived, not what changed.
            if (ValuesUpdatedEvent != null)
            {
                ValuesUpdatedEvent(null, e);
            }
        }

        private void OnPropertyChanged(string Property)
        {
            // Outside ISL mode no PropertyChanged is raised at all, so bound views do not refresh
            // from this class.
            if (!ISLMODE) return;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }

        /// <summary>
        /// Overload for prepared arguments, with the same ISL-mode gate.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!ISLMODE) return;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Both commands are created in the constructor; views bind to them to switch buffers and
        /// views.
        /// </summary>
        public ICommand SelectorCommand { get; internal set; }
        public ICommand LastBreathCommand { get; internal set; }

        /// <summary>
        /// Monitor ring buffer, prefilled to DisplayRate × WindowLenght samples with fixed times;
        /// only the values are overwritten, at current_index.
        /// </summary>
        public ObservableCollection<ExpandedWaveData> VentMonValues { get; set; }

        // The equation-of-motion chart's data: the last breath while LastBreathCommand is on,
        // the continuous buffer otherwise. LastBreathChange raises its change.
        public ObservableCollection<EOMWaveData> EquationValues => lastBreathState ? LastBreathEquationValues : ContinousEquationValues;

        // In application we have three chart, one is the main chart with pressure, flow and volume. 
        // The next chart is the continuous-chart coupled to the EquationOfMotion chart. These two
        // models handles that chart and the continuous data as well as the last-breath data.
        public BBBData BreathByBreathValues { get; set; }

        //VentMon & EOM property
        public CursorData VentMonCursor { get; set; }
        /// <summary>
        /// Follows the newest continuous sample, or the chosen last-breath sample while the
        /// last-breath view is shown.
        /// </summary>
        public CursorData EOMCursor { get; set; }

        // These are a few proeprties used by the visual aids and the equation of motion
        // helpers.
        private bool _freezeMonitor = false;
        /// <summary>
        /// While true UpdateData drops whole batches, so samples that arrive during a freeze are
        /// lost, not buffered, and no volumes are sent to the manikin.
        /// </summary>
        public bool FreezeMonitor
        {
            get { return this._freezeMonitor; }
            set
            {
                this._freezeMonitor = value;
                this.OnPropertyChanged("FreezeMonitor");
            }
        }


        private double _pistonPosition;
        /// <summary>
        /// Set from the newest equation-of-motion volume, or from the slider's sample in the
        /// last-breath view.
        /// </summary>
        public double PistonPosition
        {
            get { return this._pistonPosition; }
            internal set
            {
                this._pistonPosition = value;
                this.OnPropertyChanged("PistonPosition");
            }
        }

        private double _pressureArrowPosition;
        /// <summary>
        /// Muscle plus airway pressure minus 1; both parts are stored as absolute values.
        /// </summary>
        public double PressureArrowPosition
        {
            get { return this._pressureArrowPosition; }
            internal set
            {
                this._pressureArrowPosition = value;
                this.OnPropertyChanged("PressureArrowPosition");
            }
        }

        private double _absFlowArrowPosition;
        /// <summary>
        /// Flow already scaled by resistance / 60, as stored in the equation-of-motion buffer.
        /// </summary>
        public double AbsFlowArrowPosition
        {
            get { return this._absFlowArrowPosition; }
            internal set
            {
                this._absFlowArrowPosition = value;
                this.OnPropertyChanged("AbsFlowArrowPosition");
            }
        }

        private double _relFlowArrowPosition;
        /// <summary>
        /// Scaled flow divided by resistance / 60 gives raw flow back, then divided by the larger
        /// of PIF and PEF: raw flow 30 with PIF 60 and PEF 45 gives 0.5.
        /// </summary>
        public double RelFlowArrowPosition
        {
            get { return this._relFlowArrowPosition; }
            internal set
            {
                this._relFlowArrowPosition = value;
                this.OnPropertyChanged("RelFlowArrowPosition");
            }
        }

        #region EOM last breat helper position
        // Thie variable represents the position of the last breath slider
        // in the EOM helper. 0-100%
        private double _lastBreathSliderPosition;
        /// <summary>
        /// The setter moves the helpers to the matching sample before storing the position and
        /// raises no change itself; UpdateLastBreath raises it after resetting the slider to 0.
        /// </summary>
        public double LastBreathSliderPosition
        {
            get { return this._lastBreathSliderPosition; }
            set
            {
                this.MoveLastBreath(value);
                this._lastBreathSliderPosition = value;
            }
        }
        #endregion
        private bool _onecompmodel = true;
        /// <summary>
        /// Chooses the one-compartment view; set by UpdateLines and SessionHandler_PropertyChanged
        /// and read by the pneumothorax handlers.
        /// </summary>
        public bool OneCompModel
        {
            get { return this._onecompmodel; }
            set
            {
                this._onecompmodel = value;
                this.OnPropertyChanged("OneCompModel");
            }
        }

        /// <summary>
        /// Flips through the property setter, so the session handler and config see the new value;
        /// returns the value now in effect.
        /// </summary>
        public bool ToggleShowAllWaveforms()
        {
            bool newValue = !_showAllWaveforms;
            GlobalLogger.Log("Monitor DEBUG",
                string.Format("Old {0} New {1}", this._showAllWaveforms, newValue));
            this.ShowAllWaveforms = newValue;
            return newValue;
        }

        private bool isSetShowAllWaveforms = false;
        private bool _showAllWaveforms;
        /// <summary>
        /// In ISL mode the first read loads the value from the config file; after that, or after
        /// any set, the field is used.
        /// </summary>
        public bool ShowAllWaveforms
        {
            get
            {
                if (ISLMODE && !isSetShowAllWaveforms)
                {
                    // Opens the config of the external executable at this fixed path and reads its
                    // ShowAllWaveforms app setting; Convert.ToBoolean accepts "True" or "False" in
                    // any case.
                    string configDir = @"C:\Program Files (x86)\AltaLor Medical\PeltaBex\PeltaBex.exe";
                    Configuration config = ConfigurationManager.OpenExeConfiguration(configDir);
                    string newValue = config.AppSettings.Settings["ShowAllWaveforms"].Value;
                    bool cast = Convert.ToBoolean(newValue);
                    this._showAllWaveforms = cast;
                    // Makes the file load happen once, and lets an earlier set win over the file.
                    isSetShowAllWaveforms = true;
                }

                return this._showAllWaveforms;
            }
            set
            {
                // The field is stored in both modes, but only ISL mode informs the session and
                // raises changes.
                this._showAllWaveforms = value;
                if (ISLMODE)
                {
                    this.isSetShowAllWaveforms = true;
                    // Pushing the choice to the session handler may come back as its
                    // PropertyChanged, which SessionHandler_PropertyChanged handles.
                    this.SessionHandler.ShowAllWaveforms = _showAllWaveforms;
                    this.OnPropertyChanged("ShowAllWaveforms");
                    // Sent through PropertyChanged under this name; the ShowAllWaveformsUpdated
                    // event itself is not raised here.
                    this.OnPropertyChanged("ShowAllWaveformsUpdated");
                }

                if (ISLMODE)
                {
                    try
                    {
                        string configDir = @"C:\Program Files (x86)\AltaLor Medical\PeltaBex\PeltaBex.exe";
                        Configuration config = ConfigurationManager.OpenExeConfiguration(configDir);
                        // Updates the in-memory app setting; an error is logged with a fixed
                        // message and does not reach the caller.
                        config.AppSettings.Settings["ShowAllWaveforms"].Value = this._showAllWaveforms.ToString();
                    }
                    catch (Exception ex)
                    {
                        GlobalLogger.Log("Monitor DEBUG", "Error updating configuration.");
                    }
                }
                
            }
        }

        /// <summary>
        /// Created in the constructor and attached to the pipe on the worker thread; its State
        /// gates the breath-rate setters.
        /// </summary>
        public SessionHandler SessionHandler { get; set; }
        #region SUBS

        //Control logic
        Mutex wave_mutex = new Mutex();
        /// <summary>
        /// This mutex serialises MoveLastBreath calls, waiting at most 2 s; wave_mutex above
        /// serialises UpdateData batches.
        /// </summary>
        Mutex lastBreathMutex = new Mutex();
        /// <summary>
        /// Next write slot in VentMonValues, always in 0..Count-1; changed only inside dispatcher
        /// callbacks.
        /// </summary>
        private int current_index;
        /// <summary>
        /// Next write slot in ContinousEquationValues; also the end of the breath that
        /// UpdateLastBreath copies.
        /// </summary>
        private int eom_current_index;

        // **********************************************************************
        // Private properties of ASLMonitorViewModel
        // **********************************************************************
        #region Private properties
        PipeClient datapipe;
        /// <summary>
        /// The handlers are built on the pipe thread in DataPipeThread and stay null until then, or
        /// for good if the pipe fails to start.
        /// </summary>
        ClientDataHandler.MainHandler main_handler;
        ClientDataHandler.FilteredHandler filtered_handler;
        ClientDataHandler.BreathByBreathHandler breathbybreath_handler;
        /// <summary>
        /// Used by the breath-rate and pneumothorax handlers to read and write simulator
        /// parameters; their errors are caught and logged.
        /// </summary>
        ClientDataHandler.ParameterHandler paremeter_handler;
        /// <summary>
        /// Exists only when the constructor is asked for that environment.
        /// </summary>
        ClientDataHandler.LaerdalHandler laerdalHandler;

        /// <summary>
        /// Holds one breath; UpdateLastBreath grows or trims it to the length of the newest breath,
        /// with times starting at 0.
        /// </summary>
        ObservableCollection<EOMWaveData> LastBreathEquationValues;
        private ObservableCollection<EOMWaveData> ContinousEquationValues;

        

        #region AWBreathsPerMinute

        /// <summary>
        /// Static, so every instance shares it and each constructor replaces it.
        /// </summary>
        static IManikin manikin;
        /// <summary>
        /// The three resistance and compliance values are fetched only in ISL mode; the two rate
        /// values in every mode.
        /// </summary>
        IParameterAppValue<int> airwayLungResistanceLeftPercent;
        IParameterAppValue<int> airwayLungResistanceRightPercent;
        IParameterAppValue<int> lungCompliancePercent;
        IParameterAppValue<int> breathsPerMinute;
        IParameterAppValue<int> awbreathsPerMinute;
        /// <summary>
        /// Manikin model values, fetched only in ISL mode.
        /// </summary>
        IParameterModelDouble airwayObstructionUpper;
        IParameterModelDouble pneumothoraxLeft;
        IParameterModelDouble pneumothoraxRight;
        IParameterModelEnum breathingDirection;
        IParameterModelInteger intubationMistake;



        #endregion
        /// <summary>
        /// SelectorState routes each batch to the equation-of-motion buffer when true and to the
        /// monitor buffer otherwise; lastBreathState picks the last-breath view.
        /// </summary>
        bool SelectorState = false;
        bool lastBreathState = false;
        #endregion
        #endregion

        /// <summary>
        /// Equation-of-motion index recorded at the last breath-by-breath update; UpdateLastBreath
        /// treats it as the start of the breath.
        /// </summary>
        int newBreathID = 0;

        /// <summary>
        /// Remembers the simulator's one_compartment value, so turning all waveforms back on
        /// restores it.
        /// </summary>
        bool lastOneComp = false;

        Random r = new Random((int)DateTime.Now.Ticks);

        bool removedEvent = false;

        /// <summary>
        /// Rate markers with -1 meaning nothing synced yet. The clamp branches store 81 or 2, which
        /// differ from the clamped value, so when the manikin reports 80 or 3 back, that value
        /// passes the check against both markers and is sent to the simulator.
        /// </summary>
        private int lastSetOnDevice = -1;
        private int lastSetBBB = -1;
        /// <summary>
        /// Inspiratory effort read when a new rate is sent.
        /// </summary>
        private double lastEffort;

        /// <summary>
        /// True after a rate of 0 set both effort pressures to 0; cleared when a positive rate
        /// arrives and a stored effort exists.
        /// </summary>
        bool isPassive = false;

        /// <summary>
        /// Time of the last rate sent to the simulator; UpdateBBBData treats the following 5 s as
        /// the window for waiting on it.
        /// </summary>
        DateTime lastSetTime = DateTime.Now;

        private bool firstRun = true;

        private bool skipBPM;



        private int lastBPM = -1;
        private int oldBPM = -1;

        private int skipBPMBack;

        /// <summary>
        /// Shared by both pneumothorax handlers: whether one-compartment mode was on at the last
        /// activation, so deactivation can turn it back on.
        /// </summary>
        bool wasOneCompartment = false;

        bool oneCompartment = false;

        /// <summary>
        /// Saved left-lung values restored when the pneumothorax ends; these starting values are
        /// used only if nothing was captured first.
        /// </summary>
        double rLeftIn = 30;
        double cLeft = 25;
        double rLeftOut = 30;

        /// <summary>
        /// Right-lung counterparts, saved and restored by the right handler in the same way.
        /// </summary>
        double rRightIn = 30;
        double cRight = 25;
        double rRightOut = 30;

        /// <summary>
        /// Mirrors the simulator's in_equal_out_parameters; while true, restoring uses the inlet
        /// resistance for the outlet too.
        /// </summary>
        bool inEqOut = false;

        /// <summary>
        /// Last value the simulator reported for each subscribed lung-model variable, keyed by
        /// lower-cased name; the pneumothorax handlers prefer these over a fresh read.
        /// </summary>
        Dictionary<string, string> modelValues = new Dictionary<string, string>();

        /// <summary>
        /// Last positive spontaneous pressures; zero reports leave them untouched, so the effort
        /// can be restored after a passive period.
        /// </summary>
        private double lastEffortIn;
        private double lastEffortOut;

        /// <summary>
        /// Set when the simulator reports zero inspiratory effort, so the next positive report
        /// restores the rate.
        /// </summary>
        bool wasPassive = false;


        /// <summary>
        /// Newest chamber volumes after baseline removal, kept between SendVolumesX calls.
        /// </summary>
        double leftVol = 0;
        double rightVol = 0;

        /// <summary>
        /// Last per-lung values written to the manikin, after cutoff and pneumothorax scaling; -1
        /// until the first send.
        /// </summary>
        double lastLeftVolume = -1;
        double lastRightVolume = -1;

        /// <summary>
        /// Per-lung volumes below this are sent as 0; THRESHOLD.CFG can replace it.
        /// </summary>
        int cutoff = 25;

        /// <summary>
        /// Turned on by a negative value in THRESHOLD.CFG.
        /// </summary>
        bool logVolumes = false;

        /// <summary>
        /// Builds commands, session state and buffers, starts the pipe thread, then sets up the
        /// manikin parameters; the pipe thread runs in parallel with the manikin setup.
        /// </summary>
        public ASLMonitorViewModel(bool LaerdalEnvironment = false)
        {
            CreateSelectorCommand();
            CreateLastBreathCommand();
            SessionHandler = new SessionHandler();
            if (LaerdalEnvironment) laerdalHandler = new LaerdalHandler();
            Settings.Read();
            BreathByBreathValues = new BBBData();
            VentMonCursor = new CursorData();
            EOMCursor = new CursorData();
            // For example a display rate of 50 and a 10 s window give 500 samples at times 0, 0.02
            // … 9.98 s.
            int viewcapacity = Settings.DisplayRate * Settings.WindowLenght;
            VentMonValues = new ObservableCollection<ExpandedWaveData>();
            for (int i = 0; i < viewcapacity; i++)
                VentMonValues.Add(new ExpandedWaveData((double)i / Settings.DisplayRate, 0, 0, 0, 0, 0, 0, 0, 0));
            ContinousEquationValues = new ObservableCollection<EOMWaveData>();
            for (int i = 0; i < viewcapacity; i++)
                ContinousEquationValues.Add(new EOMWaveData((double)i / Settings.DisplayRate, 0, 0, 0, 0));
            // Starts empty; UpdateLastBreath fills it after the first complete breath.
            LastBreathEquationValues = new ObservableCollection<EOMWaveData>();

            // A relative path, so it is looked up in the process's current directory.
            if (File.Exists("THRESHOLD.CFG"))
            {
                string val = File.ReadAllText("THRESHOLD.CFG");
                if (!string.IsNullOrEmpty(val))
                {
                    // On a failed parse TryParse writes 0 into cutoff, so an unreadable file
                    // leaves no threshold at all rather than 25.
                    if (int.TryParse(val, out cutoff))
                    {
                        if (cutoff < 0)
                        {
                            // A file holding "-40" gives a threshold of 40 and turns volume
                            // logging on.
                            cutoff = Math.Abs(cutoff);
                            logVolumes = true;
                        }
                        GlobalLogger.Log("Volumes Threshold", string.Format("New value: {0}", cutoff));
                    }
                    else
                    {
                        GlobalLogger.Log("Volumes Threshold", "Failed to parse value.");
                    }
                }
            }

            // FreezeMonitor property is used by VentMonVisualAidsModel and EomVisualAidsModel
            // to inform these classes whether or not to update their visual contents. If the
            // user has clicked on the freeze-button then these classes shouldnt update their
            // information.
            FreezeMonitor = false;
            // The connection runs on its own thread, so the constructor does not wait for it.
            datapipe = new PipeClient();
            new Thread(DataPipeThread).Start();

            // The manikin gets its parameter list and is initialised before any parameter is
            // fetched.
            manikin = Tools.CreateManikin(null, null);
            manikin.SetParameterListName("asl");
            manikin.Initialize();
            if (ISLMODE)
            {
                airwayLungResistanceLeftPercent = manikin.GetParameterAppValue<int>("Laerdal.Response.Airway.LungResistanceLeft_Percent");
                airwayLungResistanceRightPercent = manikin.GetParameterAppValue<int>("Laerdal.Response.Airway.LungResistanceRight_Percent");
                lungCompliancePercent = manikin.GetParameterAppValue<int>("Laerdal.Response.Airway.LungCompliance_Percent");
            }
            // The rate parameters are fetched in both modes, so rate syncing runs even outside ISL
            // mode.
            breathsPerMinute = manikin.GetParameterAppValue<int>("Laerdal.Response.Respiration.RR_BreathsPerMinute");



            // Manikin rate changes are forwarded to the simulator by this handler, subject to the
            // skip tokens and markers.
            breathsPerMinute.ValueChanged += BreathsPerMinute_ValueChanged;
            awbreathsPerMinute = manikin.GetParameterAppValue<int>("Laerdal.Response.Respiration.awRR_BreathsPerMinute");
            awbreathsPerMinute.ValueChanged += AwbreathsPerMinute_ValueChanged;
            if (ISLMODE)
            {
                breathingDirection = manikin.GetParameterModelEnum("breathingDirection");
                airwayObstructionUpper = manikin.GetParameterModelDouble("airwayObstructionUpper");
                pneumothoraxLeft = manikin.GetParameterModelDouble("pneumothoraxLeft");
                pneumothoraxRight = manikin.GetParameterModelDouble("pneumothoraxRight");
                // These lookups are optional: one that throws leaves itself and the later ones
                // unassigned, and construction goes on.
                try
                {
                    externalVentLungVol = manikin.GetParameterAppValue<int>("External vent volume left and right lungs");
                    intubationMistake = manikin.GetParameterModelInteger("intubationMistakeDetectedByManikin");
                    lungMode = manikin.GetParameterAppValue<int>("External lung mode");
                }
                catch (Exception ex)
                {
                  
                }
                // Subscribed only after their parameters exist, and only in ISL mode.
                pneumothoraxLeft.ValueChanged += pneumoThoraxLeft_ValueChanged;
                pneumothoraxRight.ValueChanged += pneumoThoraxRight_ValueChanged;
            }
        }


        /// <summary>
        /// Subscribed but does nothing; changes to this rate are not forwarded.
        /// </summary>
        private void AwbreathsPerMinute_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sends a manikin breath-rate change to the simulator after skip tokens, clamping to 3..80
        /// in ISL mode, start-up checks and echo checks; a rate of 0 instead switches the simulated
        /// patient to passive.
        /// </summary>
        private void BreathsPerMinute_ValueChanged(object sender, PropertyChangedEventArgs e)
        {


            // Consumes the token queued by the BreathsPerMinute setter, so a rate that came from
            // the simulator is not sent back.
            if (omitNextTELRAVIOUpdate.Contains("breathsPerMinute_ValueChanged"))
            {
                omitNextTELRAVIOUpdate.Remove("breathsPerMinute_ValueChanged");
                return;
            }
            // Nothing to forward until the manikin holds a value.
            if (breathsPerMinute == null || breathsPerMinute.IsNull) { return; }

            if (ISLMODE)
            {
                // Rates above 80 are pulled back to 80 on the manikin, unless 80 is already the
                // synced rate; the 81 markers make the reported 80 count as new.
                if (ISLMODE && breathsPerMinute.Value > 80 && lastSetBBB != 80)
                {
                    GlobalLogger.Log("BPM Handler", string.Format("Rejected change due to high rate correction {0}", breathsPerMinute.Value));
                    lastSetBBB = 81;
                    breathsPerMinute.Value = 80;

                    lastSetOnDevice = 81;

                }
                else if (breathsPerMinute.Value < 3 && breathsPerMinute.Value > 0)
                {
                    // Rates 1 and 2 are raised to 3, with 2 as the marker so the reported 3 counts
                    // as new; 0 is left alone because it means passive.
                    lastSetBBB = 2;
                    breathsPerMinute.Value = 3;
                    lastSetOnDevice = 2;
                }
            }
           



            GlobalLogger.Log("BPM Handler", string.Format("Event fired - {0} - Last BBB {1} - Last Device {2}",
                breathsPerMinute.Value, lastSetBBB, lastSetOnDevice));

            // A 0 before anything was synced is the manikin's start-up value, not a request.
            if (breathsPerMinute.Value == 0 && lastSetBBB == -1)
            {
                GlobalLogger.Log("BPM Handler", string.Format("Uninitialized - skipping"));
                return;
            }

            // Before any device write, a manikin rate that already equals the simulator's reported
            // rate is not sent again; for example markers -1 and 15 with a value of 15 return
            // here.
            if (lastSetOnDevice <= 0 && lastSetBBB != 0 && breathsPerMinute.Value == lastSetBBB)
            {
                GlobalLogger.Log("BPM Handler", string.Format("Not setting > 0 {0}, {1}, {2}", lastSetOnDevice, lastSetBBB, breathsPerMinute.Value));
                return;
            }

            #region ISL Interlock Work

            // Only a rate that differs from both markers is sent; an echo of the rate
            // UpdateBBBData just mirrored matches them and stops here.
            if (breathsPerMinute.Value != lastSetOnDevice && breathsPerMinute.Value != lastSetBBB)
            {
                // Makes the next breath-by-breath update skip mirroring, because the simulator
                // still reports the old rate for a while.
                OmitNext("breathsPerMinute_Bounceback");
                lastSetBBB = breathsPerMinute.Value;
                lastSetOnDevice = breathsPerMinute.Value;



                // Starts the 5 s window in which UpdateBBBData keeps skipping while the simulator
                // reports a different rate.
                lastSetTime = DateTime.Now;
                try
                {
                    // Any failure here, including a parameter handler not yet created, is logged
                    // with whether the handler was null.
                    lastEffort = Double.Parse(paremeter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value);
                    // Entering passive: both effort pressures go to 0 in one batch and lastSetBBB
                    // becomes 0; the rate itself is not sent.
                    if (ISLMODE && breathsPerMinute.Value == 0 && !isPassive)
                    {
                        isPassive = true;
                        lastEffort = Double.Parse(paremeter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value);
                        paremeter_handler.BeginSet();
                        paremeter_handler.Set("(spont_breath)", new string[] { "spont_insp_pressure" },
                        new string[] { "0" });
                        paremeter_handler.Set("(spont_breath)", new string[] { "spont_exp_pressure" },
                        new string[] { "0" });
                        paremeter_handler.EndSet();
                        lastSetBBB = 0;
                        GlobalLogger.Log("BPM Handler", string.Format("RR 0 - effort set to 0, was {0}", lastEffortIn));
                    }
                    else if (ISLMODE && isPassive && lastEffortIn > 0.1)
                    {
                        // Leaving passive: the stored efforts and the new rate are restored in one
                        // batch, but only if the simulator's inspiratory effort is still below 1.
                        isPassive = false;
                        if (Double.Parse(paremeter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value) < 1 && lastEffortIn > 0.1)
                        {
                            paremeter_handler.BeginSet();
                            paremeter_handler.Set("(spont_breath)", new string[] { "spont_insp_pressure" },
                            new string[] { lastEffortIn.ToString() });
                            paremeter_handler.Set("(spont_breath)", new string[] { "spont_exp_pressure" },
                            new string[] { lastEffortOut.ToString() });
                            paremeter_handler.Set("(spont_breath)", new string[] { "breathing_rate" },
                                new string[] { breathsPerMinute.Value.ToString() });
                            paremeter_handler.EndSet();
                        }
                        GlobalLogger.Log("BPM Handler", string.Format("RR > 0 and was passive - effort set to {0}", lastEffort));
                    }
                    else
                    {
                        // The usual case sends only the rate, as a single write outside a batch.
                        paremeter_handler.Set("(spont_breath)", new string[] { "breathing_rate" },
                        new string[] { breathsPerMinute.Value.ToString() });
                    }
                }
                catch (Exception ex)
                {
                    GlobalLogger.Log("BPM Handler", string.Format("Error setting value p {0}   {1}", paremeter_handler == null, ex));
                }
                
            }
            #endregion

        }

        /// <summary>
        /// Applies or lifts a left pneumothorax on the simulator's lung model. On activation it
        /// saves the inlet and outlet resistances and compliance, then writes the fixed
        /// pneumothorax values; on deactivation it writes the saved values back. All writes share
        /// one batch.
        /// </summary>
        private void pneumoThoraxLeft_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ISLMODE) return;
            #region ISL CODE
            try
            {
                GlobalLogger.Log("Pneumo Handler", string.Format("Left Pneumo {0}", PneumothoraxLeft));
                // Everything up to EndSet goes to the simulator as one batch, so it never sees
                // half the change.
                paremeter_handler.BeginSet();

                // Pneumo Left...
                if (PneumothoraxLeft)
                {
                    // Force the model to recontigure...

               
                     if (this.OneCompModel)// If one compartment mode is enabled...
                      {
                          // Enabled. Disable it so the model recalculates...
                          paremeter_handler.Set("(lung_model)", new string[] { "one_compartment" },
                              new string[] { "false" });
                          // One-compartment mode would make both lungs share values, so it is
                          // turned off and remembered for restoring.
                          wasOneCompartment = true;
                      }
                      else
                      {
                          wasOneCompartment = false;
                      }

                    // Values cached in modelValues are used first; otherwise the current simulator
                    // value is read.
                    string val;
                    // Get the values as set-by-the-tool or fallback to Laerdal...
                    if (modelValues.TryGetValue("r_left_in", out val))
                    {
                        // Set by tool...
                        rLeftIn = Double.Parse(val);
                    }
                    else
                    {
                        // Not set by tool, use current value and save command...
                        string tmp = paremeter_handler.Modules["(lung_model)"].Variables["r_left_in"].Value;
                        rLeftIn = Double.Parse(tmp);
                    }

                    if (modelValues.TryGetValue("c_left_s0_a1", out val))
                    {
                        // Set by tool...
                        cLeft = Double.Parse(val);
                        GlobalLogger.Log("TELRAVIOConnector", string.Format("Pneumo Stored CLEFT value {0}", cLeft));
                    }
                    else
                    {
                        // Not set by tool, use current value and save command...
                        string tmp = paremeter_handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value;
                        cLeft = Double.Parse(tmp);
                        GlobalLogger.Log("TELRAVIOConnector", string.Format("Pneumo (2) Stored CLEFT value {0}", cLeft));
                    }

                    // Normally set
                    if (!inEqOut && modelValues.TryGetValue("r_left_out", out val))
                    {
                        // Set by tool...
                        rLeftOut = Double.Parse(val);
                    }

                    // Both branches give the same string; the compliance gives 10 × 20 = 200,
                    // because the handler returned already outside ISL mode.
                    string resistance = ISLMODE ? ISL_PNEUMO_RESISTANCE : ASLMonitorViewModel.ISL_PNEUMO_RESISTANCE;
                    string compliance = ISLMODE ? (ISL_PNEUMO_COMPLIANCE * 20).ToString(CultureInfo.InvariantCulture) : (ISL_PNEUMO_COMPLIANCE * 400).ToString(CultureInfo.InvariantCulture);

                    // The outlet resistance and compliance are overwritten only after their old
                    // values were saved above.
                    paremeter_handler.Set("(lung_model)", new string[] { "r_left_out" },
                       new string[] { resistance });

                    paremeter_handler.Set("(lung_model)", new string[] { "c_left_s0_a1" },
                       new string[] { compliance });

                    GlobalLogger.Log("TELRAVIOConnector", "Left pneumothorax activated");
                }
                else
                {
                    // Turning the pneumothorax off restores the saved outlet resistance (the
                    // inlet one while in equals out) and compliance and, if it was on before,
                    // one-compartment mode.
                    paremeter_handler.Set("(lung_model)", new string[] { "r_left_out" },
                        new string[] { (inEqOut ? rLeftIn : rLeftOut).ToString() });

                    // Restores the compliance captured at activation.
                    paremeter_handler.Set("(lung_model)", new string[] { "c_left_s0_a1" },
                        new string[] { cLeft.ToString() });

                    // wasOneCompartment is shared with the right-side handler, so the last
                    // activation on either side decides this.
                    if (wasOneCompartment)
                    {
                        paremeter_handler.Set("(lung_model)", new string[] { "one_compartment" },
                            new string[] { "true" });
                    }

                    GlobalLogger.Log("TELRAVIOConnector", "Left pneumothorax deactivated");
                }

                // Commits the batch; an exception before it is logged and the batch is not
                // committed here.
                paremeter_handler.EndSet();
            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Pneumo Handler", string.Format("Left Pneumo Error {0}", ex));
            }
            #endregion
        }

        /// <summary>
        /// Right-side counterpart of the left handler. One difference: the inlet resistance comes
        /// only from modelValues, with no fallback read, so rRightIn keeps its previous value when
        /// nothing was cached.
        /// </summary>
        private void pneumoThoraxRight_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ISLMODE) return;
            #region ISL CODE
            GlobalLogger.Log("Pneumo Handler", string.Format("Right Pneumo {0}", PneumothoraxRight));
            try
            {
                // One batch for all writes, as on the left side.
                paremeter_handler.BeginSet();

                // Pneumo Right...
                if (PneumothoraxRight)
                {
                    // Force the model to recontigure...


                    if (this.OneCompModel)// If one compartment mode is enabled...
                    {
                        // Enabled. Disable it so the model recalculates...
                        paremeter_handler.Set("(lung_model)", new string[] { "one_compartment" },
                            new string[] { "false" });
                        // Shares wasOneCompartment with the left handler.
                        wasOneCompartment = true;
                    }
                    else
                    {
                        wasOneCompartment = false;
                    }

                    // Holds each cached lookup; the compliance, unlike the inlet resistance, falls
                    // back to a fresh read.
                    string val;
                    // Get the values as set-by-the-tool or fallback to Laerdal...
                    if (modelValues.TryGetValue("r_right_in", out val))
                    {
                        // Set by tool...
                        rRightIn = Double.Parse(val);
                    }
                  
                    if (modelValues.TryGetValue("c_right_s0_a1", out val))
                    {
                        // Set by tool...
                        cRight = Double.Parse(val);
                        GlobalLogger.Log("TELRAVIOConnector", string.Format("Pneumo Stored CRIGHT value {0}", cRight));
                    }
                    else
                    {
                        // Not set by tool, use current value and save command...
                        string tmp = paremeter_handler.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value;
                        cRight = Double.Parse(tmp);
                        GlobalLogger.Log("TELRAVIOConnector", string.Format("Pneumo (2) Stored CRIGHT value {0}", cRight));
                    }

                    // Normally set
                    if (!inEqOut && modelValues.TryGetValue("r_right_out", out val))
                    {
                        // Set by tool...
                        rRightOut = Double.Parse(val);
                    }

                    // Same fixed values as on the left: resistance 500 and compliance 200.
                    string resistance = ISLMODE ? ISL_PNEUMO_RESISTANCE : ASLMonitorViewModel.ISL_PNEUMO_RESISTANCE;
                    string compliance = ISLMODE ? (ISL_PNEUMO_COMPLIANCE * 20).ToString(CultureInfo.InvariantCulture) : (ISL_PNEUMO_COMPLIANCE * 400).ToString(CultureInfo.InvariantCulture);

                    paremeter_handler.Set("(lung_model)", new string[] { "r_right_out" },
                       new string[] { resistance });

                    paremeter_handler.Set("(lung_model)", new string[] { "c_right_s0_a1" },
                       new string[] { compliance });

                    GlobalLogger.Log("TELRAVIOConnector", "Right pneumothorax activated");
                }
                else
                {
                    // While in equals out, the inlet resistance is written as the outlet
                    // resistance.
                    paremeter_handler.Set("(lung_model)", new string[] { "r_right_out" },
                        new string[] { (inEqOut ? rRightIn : rRightOut).ToString() });

                    paremeter_handler.Set("(lung_model)", new string[] { "c_right_s0_a1" },
                        new string[] { cRight.ToString() });

                    // One-compartment mode comes back only if the last activation on either side
                    // found it on.
                    if (wasOneCompartment)
                    {
                        paremeter_handler.Set("(lung_model)", new string[] { "one_compartment" },
                            new string[] { "true" });
                    }

                    GlobalLogger.Log("TELRAVIOConnector", "Right pneumothorax deactivated");
                }

                // Commits the batch for this side.
                paremeter_handler.EndSet();

            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Pneumo Handler", string.Format("Right Pneumo Error {0}", ex));
            }
            #endregion
        }
        /// <summary>
        /// The command's argument reaches SelectorChange unchanged.
        /// </summary>
        private void CreateSelectorCommand()
        {
            SelectorCommand = new RelayCommand(SelectorChange);
        }

        private void SelectorChange(object State)
        {
            // The command argument must be a bool; anything else makes the cast throw.
            SelectorState = (bool)State;
        }

        /// <summary>
        /// Toggles between the continuous and last-breath equation-of-motion data.
        /// </summary>
        private void CreateLastBreathCommand()
        {
            LastBreathCommand = new RelayCommand(LastBreathChange);
        }

        private void LastBreathChange(object State)
        {
            // The cursor goes to time 0 because last-breath samples start at 0, and the changed
            // EquationValues makes the chart switch collections.
            lastBreathState = (bool)State;
            if (lastBreathState)
            {
                EOMCursor.XValue = 0;
            }
            OnPropertyChanged("EquationValues");
        }

        /// <summary>
        /// Runs on its own thread: starts the pipe and its reader, then builds the handler chain
        /// and subscriptions in order; the data handlers are attached before any parameter
        /// subscription.
        /// </summary>
        private void DataPipeThread()
        {
            // Connect to data pipe...
            if (!datapipe.Start("ALSMonitor"))
            {
                // Without the pipe no data can arrive, so the failure is logged and the pipe
                // worker thread ends.
                GlobalLogger.Log("Monitor Startup", "Could not start the PipeClient for the ASL 5000 connection");
                return;
            }

            // Reading runs on a further thread so this one can go on building handlers.
            Thread readthread = new Thread(datapipe.ReadData);
            readthread.Start();

            main_handler = new ClientDataHandler.MainHandler(datapipe);
            // The session handler gets pipe messages first; the optional handler is then attached
            // and connected.
            main_handler.AssignSpecificHandler(SessionHandler);
            if (laerdalHandler != null)
            {
                main_handler.AssignSpecificHandler(laerdalHandler);
                laerdalHandler.InvokeConnection();
                var l = laerdalHandler.manikin;
            }

            // Filtered data for the nine signals read by UpdateVentMonValues, UpdateEquationValues
            // and SendVolumesX; batches arrive at UpdateData on the pipe's threads.
            filtered_handler = new ClientDataHandler.FilteredHandler(main_handler);
            filtered_handler.NewDataEvent += new NumericEventHandler(UpdateData);
            filtered_handler.Subscribe(new string[] { "AirwayPressure", "Chamber1Pressure", "Chamber2Pressure",
                                                    "TotalVolume", "Chamber1Volume", "Chamber2Volume", "TotalFlow",
                                                    "MusclePressure", "TidalVolume"});

            // Per-breath values go to UpdateBBBData, which also uses them to sync the rate and
            // capture the last breath.
            breathbybreath_handler = new ClientDataHandler.BreathByBreathHandler(main_handler);
            breathbybreath_handler.NewDataEvent += new NumericEventHandler(UpdateBBBData);
            breathbybreath_handler.Subscribe(new string[] { "PPLAT","BreathNumber", "IToERatio", "TidalVolume",
                                                            "PEEP", "PIP", "BreathRate", "PIF", "PEF" });

            try
            {
                // Creation, subscriptions and handler hookups share one try, so a failure skips
                // whatever follows it and is logged.
                paremeter_handler = new ClientDataHandler.ParameterHandler(main_handler);
                if (ISLMODE)
                {
                    paremeter_handler.Subscribe("(lung_model)", new string[] { "r_trachea_in", "c_left_s0_a1", "c_right_s0_a1", "r_right_in", "r_right_out",
                "r_left_in", "r_left_out", "one_compartment", "in_equal_out_parameters"}, true);
                }
              
                // Spontaneous-breathing values are subscribed in every mode; their pressure
                // handlers only in ISL mode.
                paremeter_handler.Subscribe("(spont_breath)", new string[] { "breathing_rate" , "spont_insp_pressure", "spont_exp_pressure"  }, true);
                if (ISLMODE)
                {
                    // one_compartment changes drive the view mode; the other lung variables only
                    // refresh the modelValues cache.
                    paremeter_handler.Modules["(lung_model)"].Variables["one_compartment"].ValueChanged += UpdateLines;
                    paremeter_handler.Modules["(lung_model)"].Variables["r_trachea_in"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["c_right_s0_a1"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["r_right_in"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["r_right_out"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["r_left_in"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["r_left_out"].ValueChanged += ASLMonitorViewModel_ValueChanged;
                    paremeter_handler.Modules["(lung_model)"].Variables["in_equal_out_parameters"].ValueChanged += ASLMonitorViewModel_ValueChangedINOUT;
                    paremeter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].ValueChanged += ASLMonitor_SpontInspPressureChanged;
                    paremeter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].ValueChanged += ASLMonitor_SpontExpPressureChanged;
                }
                // Breath-rate changes from the simulator are only logged; rate syncing goes
                // through the breath-by-breath data.
                paremeter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].ValueChanged += ASLMonitor_BreathRateChanged;


            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Monitor Startup", string.Format("Error {0}", ex));
            }

            // The session handler is set up and watched before Announce, so its first replies are
            // handled.
            SessionHandler.SubscribeWaveformType();
            SessionHandler.GetWaveformOption();
            SessionHandler.PropertyChanged += SessionHandler_PropertyChanged;
            SessionHandler.Announce();
        }

        /// <summary>
        /// Logs the simulator's reported rate, or a parse failure; nothing is stored.
        /// </summary>
        private void ASLMonitor_BreathRateChanged(object sender, EventArgs e)
        {
            var spontData = (VariableData)sender;
            int ret = 0;
            if (spontData != null && int.TryParse(spontData.Value, out ret))
            {
                GlobalLogger.Log("Monitor Variable", string.Format("AWRR Changed {0}", ret));
            }
            else
            {
                GlobalLogger.Log("Monitor Variable", "Failed RR Parse");
            }
        }

        /// <summary>
        /// Keeps only positive expiratory efforts, for restoring after passive breathing.
        /// </summary>
        private void ASLMonitor_SpontExpPressureChanged(object sender, EventArgs e)
        {
            var spontData = (VariableData)sender;
            if (spontData != null)
            {
                double ret = 0;
                if (double.TryParse(spontData.Value, out ret))
                {
                    if (ret > 0)
                    {
                        lastEffortOut = ret;
                        GlobalLogger.Log("Capture Variable", string.Format("SEP {0}", ret));
                    }
                }
            }
        }


        /// <summary>
        /// Mirrors the simulator's inspiratory effort into the manikin rate: zero sets the rate to
        /// 0, and the next positive value restores the rate last synced.
        /// </summary>
        private void ASLMonitor_SpontInspPressureChanged(object sender, EventArgs e) 
        { 
            
            var spontData = (VariableData)sender;
            if (spontData != null) 
            { 
                double ret = 0; 
                if (double.TryParse(spontData.Value, out ret)) 
                { 
                    if (ret > 0) 
                    { 
                        lastEffortIn = ret ;
                        GlobalLogger.Log("Capture Variable", string.Format("SIP {0}", ret));
                    }
                    
                    // The lung reporting zero effort is mirrored to the manikin as rate 0. The
                    // setter queues the skip token that keeps its write from being sent back to
                    // the lung; a token queued here as well would stay queued when the setter
                    // writes nothing (the manikin already at 0), and swallow the next rate set.
                    if (ret == 0)
                    {
                        wasPassive = true;
                        this.BreathsPerMinute = 0;

                    }
                    else
                    {
                        if (wasPassive) 
                        { 
                            // lastSetBBB holds the rate last synced; the setter only writes it
                            // while the session is running.
                            this.BreathsPerMinute = this.lastSetBBB;
                            wasPassive = false;
                            
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A value that does not parse makes TryParse leave inEqOut false.
        /// </summary>
        private void ASLMonitorViewModel_ValueChangedINOUT(object sender, EventArgs e)
        {
            if (!ISLMODE) return;
            VariableData vd = (VariableData)sender;
            if (bool.TryParse(vd.Value, out inEqOut))
            {
                GlobalLogger.Log("Monitor Variable", string.Format("In Equals Out set to {0}", inEqOut));
            }
        }

        /// <summary>
        /// Caches every reported lung-model value so the pneumothorax handlers can save the
        /// simulator's values.
        /// </summary>
        private void ASLMonitorViewModel_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                VariableData vd = (VariableData)sender;
                
                GlobalLogger.Log("Monitor Variable", "Variable: " + vd.Variable + "\t\tValue: " + vd.Value);

                

                // Keys are lower-cased, so "R_Left_In" and "r_left_in" share one entry.
                if (modelValues.ContainsKey(vd.Variable.ToLower()))
                {
                    modelValues[vd.Variable.ToLower()] = vd.Value;
                }
                else
                {
                    modelValues.Add(vd.Variable.ToLower(), vd.Value);
                }
            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Monitor Variable", string.Format("Error {0}", ex));
            }
        }

        /// <summary>
        /// Hiding waveforms always forces the one-compartment view; showing them returns to the
        /// simulator's last one_compartment setting.
        /// </summary>
        void SessionHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowAllWaveforms")
            {
                this._showAllWaveforms = this.SessionHandler.ShowAllWaveforms;
                this.OnPropertyChanged("ShowAllWaveforms");
                if (!_showAllWaveforms)
                {
                    OneCompModel = true;
                }
                else
                {
                    if (lastOneComp)
                        OneCompModel = true;
                    else
                        OneCompModel = false;
                }
            }
        }


        /// <summary>
        /// Both queues start with three zeros and grow to at most 11 items: at 11, one item is
        /// removed before the next is added.
        /// </summary>
        Queue<int> lq = new Queue<int>(new int[3]);
        Queue<int> rq = new Queue<int>(new int[3]);

        /// <summary>
        /// Clears the volume history and the baseline values SendVolumesX subtracts.
        /// </summary>
        public void ResetVolumeQueue()
        {
            lq = new Queue<int>(new int[3]);
            rq = new Queue<int>(new int[3]);
            PEEP = 0;
            tidalVolume = 0;
            baselineVolume = 0;
            totalVol = 0;
        }

        /// <summary>
        /// The packed left and right volumes; the backing parameter may be unassigned if its lookup
        /// failed or outside ISL mode.
        /// </summary>
        public int LungVolume
        {
            get { return externalVentLungVol.Value; }
            set { externalVentLungVol.Value = value; }
        }
        IParameterAppValue<int> externalVentLungVol;

        IParameterAppValue<int> lungMode;
        /// <summary>
        /// External lung mode on the manikin; the value is written as given.
        /// </summary>
        public int LungMode
        {
            get { return lungMode.Value; }
            set { lungMode.Value = value; }
        }

        readonly SemaphoreSlim _volumeLock = new SemaphoreSlim(1, 1);

        int lastVolL = 0;
        int lastVolR = 0;

        /// <summary>
        /// When true, a pneumothorax side reports a tenth of its volume.
        /// </summary>
        bool pneumoRiseLogic = true;

        double lastVT = 0;
        double maxVTot = 0;


        /// <summary>
        /// Grows by 1 for each sample at or above warnPressure and by 100 for each at or above
        /// stopPressure; a sample below both resets it. Over 10 raises the warning at the next
        /// breath-by-breath update.
        /// </summary>
        int overPressureCount = 0;

        public double airwayPressure = 0;

        /// <summary>
        /// One sample at 60 crosses the warning count at once; at 50 it takes 11 samples in a row.
        /// </summary>
        double warnPressure = 50;
        double stopPressure = 60;

        public bool isAssisted = false;
        public bool isSpontaneous = false;

        double musclePressure = 0;

        /// <summary>
        /// Public so other code can set them; ResetVolumeQueue zeroes them.
        /// </summary>
        public double PEEP = 0;
        public double tidalVolume = 0;
        public double baselineVolume = 0;
        public double totalVol = 0;
        public double maxLungbagCapacity = 350;

        /// <summary>
        /// Sends the newest chamber volumes to the manikin: baseline removal, mainstem and negative
        /// clamps, rounding, cutoff and pneumothorax scaling, then left and right packed into one
        /// int.
        /// </summary>
        public void SendVolumesX(object sender, NumericEventArgs e)
        {
            if (!ISLMODE) return;
            try
            {

                if (e == null)
                {
                    Console.WriteLine("Null Event in Volumes");
                    return;
                }


                // An empty batch sends nothing, so the manikin keeps its last volumes.
                if (e?.Data == null || e.NewValues == 0)
                {
                    return;
                }


                int maxVol = 0;
                int vol = 0;
                int volts = 0;
                int volInts = 0;

                int lastbaseline = 0;

                // Only the newest sample of each chamber is used; the rest of the batch is not
                // sent.
                var chamberLeft = e.Data["Chamber1Volume"];
                var chamberRight = e.Data["Chamber2Volume"];
                leftVol = chamberLeft.Last();
                rightVol = chamberRight.Last();
                // Half the baseline comes off each lung, only while PEEP is above 0.5; a baseline
                // of 300 takes 150 from each.
                lastbaseline = Convert.ToInt32(baselineVolume / 2);
                if (PEEP > 0.5)
                {
                    leftVol -= lastbaseline;
                    rightVol -= lastbaseline;
                    
                }

                // With the mainstem flag set the left lung counts as empty.
                if (Convert.ToBoolean(this.RightMainstem))
                {
                    leftVol = 0;
                }

                if (leftVol < 0)
                {
                    leftVol = 0;
                }
                if (rightVol < 0)
                {
                    rightVol = 0;
                }

                
                // Rounds half up: 120.3 gives floor(241.6) = 241, then 120; 120.7 gives 242, then
                // 121; 120.5 gives 242, then 121.
                int left = (int)Math.Floor((leftVol + 0.5) * 2);
                left /= 2;
                int right = (int)Math.Floor((rightVol + 0.5) * 2);
                right /= 2;

                // Small volumes read as 0 so the manikin shows no rise.
                if (left < cutoff)
                {
                    left = 0;
                }
                if (right < cutoff)
                {
                    right = 0;
                }

                // Integer division, so 347 becomes 34.
                if (this.pneumoRiseLogic)
                {
                    if (PneumothoraxLeft)
                    {
                        left /= 10;
                    }
                    if (PneumothoraxRight)
                    {
                        right /= 10;
                    }
                }
                

                

                // The history keeps its size bounded by dropping the oldest value first.
                if (lq.Count > 10)
                {
                    lq.Dequeue();
                }
                lq.Enqueue(left);

                if (rq.Count > 10)
                {
                    rq.Dequeue();
                }
                rq.Enqueue(right);

                // Left goes in the high 16 bits and right in the low 16: 300 and 250 give 300 ×
                // 65536 + 250 = 19661050.
                volInts = (left << 16) | right;
                vol = left + right;

                // maxVol starts at 0 per call, so any nonzero total selects this packing, and a
                // zero total leaves volts at 0, which matches the packing anyway.
                if (vol > maxVol)
                {
                    maxVol = vol;
                    volts = volInts;
                }

                lastLeftVolume = left;
                lastRightVolume = right;


                // One manikin write per batch; any exception is caught and the batch is lost.
                LungVolume = volts;
            }
            catch (Exception ex)
            {

            }
        }
        

        /// <summary>
        /// Handles a waveform batch under wave_mutex: routes it to one ring buffer, raises
        /// ValuesUpdatedEvent and in ISL mode sends volumes; each early return releases the mutex
        /// first.
        /// </summary>
        private void UpdateData(object sender, NumericEventArgs e)
        {
            wave_mutex.WaitOne();

            if (e.NewValues == 0)
            {
                wave_mutex.ReleaseMutex();
                return;
            }

            // Without a WPF application there is no dispatcher to write through; frozen batches
            // are dropped as well, so no volumes are sent either.
            if ((Application.Current == null || FreezeMonitor))
            {
                wave_mutex.ReleaseMutex();
                return;
            }

            try
            {
                // Only the selected buffer gets the batch; the other keeps its old samples until
                // the selector changes back.
                if (SelectorState)
                {
                    UpdateEquationValues(e);
                }
                else
                {
                    UpdateVentMonValues(e);
                }

                // The buffer writes were only queued on the dispatcher, so listeners can run
                // before the batch is in place.
                OnValuesUpdated(EventArgs.Empty);

                if (ISLMODE)
                    SendVolumesX(sender, e);
            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Monitor DEBUG", "Exception in UpdateData: " + ex.Message + "\n\n" + ex.StackTrace);
            }
            finally
            {
                wave_mutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Writes one batch into the monitor ring buffer on the UI thread; the arrays are fetched
        /// here and captured by the callback.
        /// </summary>
        private void UpdateVentMonValues(NumericEventArgs e)
        {
            double[] airwaypressure_update = e.Data["AirwayPressure"];
            double[] musclepressure_update = e.Data["MusclePressure"];
            double[] chamber1pressure_update = e.Data["Chamber1Pressure"];
            double[] chamber2pressure_update = e.Data["Chamber2Pressure"];
            double[] totalvolume_update = e.Data["TotalVolume"];
            double[] tidalvolume_update = e.Data["TidalVolume"];
            double[] chamber1volume_update = e.Data["Chamber1Volume"];
            double[] chamber2volume_update = e.Data["Chamber2Volume"];
            double[] flow_update = e.Data["TotalFlow"];

            // All buffer writes run on the UI thread, and current_index is read when the callback
            // runs, not when it was queued.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Reaching the end exactly also takes this branch. With 500 slots, index 490 and
                // 20 new samples, slots 490–499 get samples 0–9, the index becomes 20 − 500 + 490
                // = 10, and slots 0–9 get samples 10–19.
                if (current_index + e.NewValues >= VentMonValues.Count)
                {
                    int i;
                    int j;
                    // The buffer will overflow - we have to use the tail.
                    for (i = 0, j = current_index; j < VentMonValues.Count; j++, i++)
                    {
                        VentMonValues[j].AirwayPressure = Math.Round(airwaypressure_update[i], 2);
                        if (ISLMODE)
                        {
                            // Over-pressure is counted only in this loop, over the samples written
                            // before the wrap.
                            if (airwaypressure_update[i] >= stopPressure)
                            {
                                overPressureCount += 100;
                            }
                            else if (airwaypressure_update[i] >= warnPressure)
                            {
                                overPressureCount++;
                            }
                            else
                            {
                                overPressureCount = 0;
                                overPressureWarningSent = false;
                            }
                        }
                        VentMonValues[j].MusclePressure = Math.Round(musclepressure_update[i], 2);
                        VentMonValues[j].Chamber1Pressure = Math.Round(chamber1pressure_update[i], 2);
                        VentMonValues[j].Chamber2Pressure = Math.Round(chamber2pressure_update[i], 2);
                        VentMonValues[j].TotalVolume = Math.Round(totalvolume_update[i], 2);
                        VentMonValues[j].TidalVolume = Math.Round(tidalvolume_update[i], 2);
                        VentMonValues[j].Chamber1Volume = Math.Round(chamber1volume_update[i], 2);
                        VentMonValues[j].Chamber2Volume = Math.Round(chamber2volume_update[i], 2);
                        // Flow with magnitude below 1 is shown as 0, others rounded to one
                        // decimal.
                        VentMonValues[j].Flow = Math.Abs(flow_update[i]) < 1 ? 0 : Math.Round(flow_update[i], 1);
                        // The cursor follows the last sample written.
                        VentMonCursor.XValue = VentMonValues[j].Time;
                        VentMonCursor.YValue = VentMonValues[j].TotalVolume;
                 
                    }
                    // Set index to start from begining (keep the remainder)
                    current_index = (e.NewValues - VentMonValues.Count) + current_index;


                    // Do the rest of the copy
                    for (j = 0; j < current_index; j++, i++)
                    {
                        VentMonValues[j].AirwayPressure = Math.Round(airwaypressure_update[i], 2);
                        VentMonValues[j].MusclePressure = Math.Round(musclepressure_update[i], 2);
                        VentMonValues[j].Chamber1Pressure = Math.Round(chamber1pressure_update[i], 2);
                        VentMonValues[j].Chamber2Pressure = Math.Round(chamber2pressure_update[i], 2);
                        VentMonValues[j].TotalVolume = Math.Round(totalvolume_update[i], 2);
                        VentMonValues[j].TidalVolume = Math.Round(tidalvolume_update[i], 2);
                        VentMonValues[j].Chamber1Volume = Math.Round(chamber1volume_update[i], 2);
                        VentMonValues[j].Chamber2Volume = Math.Round(chamber2volume_update[i], 2);
                        VentMonValues[j].Flow = Math.Abs(flow_update[i]) < 1 ? 0 : Math.Round(flow_update[i], 1);
                        VentMonCursor.XValue = VentMonValues[j].Time;
                        VentMonCursor.YValue = VentMonValues[j].TotalVolume;
                        
                    }
                }
                else
                {
                    // The buffer will not overflow
                    for (int i = current_index; i < current_index + e.NewValues; i++)
                    {
                        // The batch fits without wrapping, so sample i - current_index goes to
                        // slot i.
                        VentMonValues[i].AirwayPressure = Math.Round(airwaypressure_update[i - current_index], 2);
                        VentMonValues[i].MusclePressure = Math.Round(musclepressure_update[i - current_index], 2);
                        VentMonValues[i].Chamber1Pressure = Math.Round(chamber1pressure_update[i - current_index], 2);
                        VentMonValues[i].Chamber2Pressure = Math.Round(chamber2pressure_update[i - current_index], 2);
                        VentMonValues[i].TotalVolume = Math.Round(totalvolume_update[i - current_index], 2);
                        VentMonValues[i].TidalVolume = Math.Round(tidalvolume_update[i - current_index], 2);
                        VentMonValues[i].Chamber1Volume = Math.Round(chamber1volume_update[i - current_index], 2);
                        VentMonValues[i].Chamber2Volume = Math.Round(chamber2volume_update[i - current_index], 2);
                        VentMonValues[i].Flow = Math.Abs(flow_update[i - current_index]) < 1 ? 0 : Math.Round(flow_update[i - current_index], 1);
                        VentMonCursor.XValue = VentMonValues[i].Time;
                        VentMonCursor.YValue = VentMonValues[i].TotalVolume;
                       
                    }
                    // Update VentMon index
                    current_index = e.NewValues + current_index;
                }
            }));
        }
        /// <summary>
        /// Mirrors the simulator's one_compartment value into the view; off gives the
        /// two-compartment view only while all waveforms are shown.
        /// </summary>
        private void UpdateLines(object sender, EventArgs e)
        {
           
            // Compared without case, so "True" or "TRUE" also select one compartment.
            if (String.Equals(((VariableData)sender).Value.ToString(), "true", StringComparison.CurrentCultureIgnoreCase))
            {
                this.OneCompModel = true;
                lastOneComp = true;
            }
            else
            {
                if (this._showAllWaveforms)
                    this.OneCompModel = false;
                lastOneComp = false;
            }
        }

        /// <summary>
        /// Writes one batch of equation-of-motion terms into the continuous ring buffer on the UI
        /// thread and moves the helper visuals to the newest sample unless the last-breath view is
        /// shown.
        /// </summary>
        private void UpdateEquationValues(NumericEventArgs e)
        {
            double[] volume_update = e.Data["TotalVolume"];
            double[] flow_update = e.Data["TotalFlow"];
            double[] musclepressure_update = e.Data["MusclePressure"];
            double[] airwaypressure_update = e.Data["AirwayPressure"];

            // Read once on the calling thread, so the whole batch uses one resistance and
            // compliance. The compliance term is 2000 / c: c_left 25 gives 80, so a volume of 400
            // is stored as 5; flow 30 with resistance 20 is stored as 30 × 20 / 60 = 10.
            double resistance = Convert.ToDouble(paremeter_handler.Modules["(lung_model)"].Variables["r_trachea_in"].Value, CultureInfo.InvariantCulture);
            double compliance = (1 / (Convert.ToDouble(paremeter_handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture) / 2000));
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Same wrap split as the monitor buffer.
                if (eom_current_index + e.NewValues >= ContinousEquationValues.Count)
                {
                    int i;
                    int j;
                    for (i = 0, j = eom_current_index; j < ContinousEquationValues.Count; i++, j++)
                    {
                        ContinousEquationValues[j].Volume = volume_update[i] / compliance;
                        // Pressures are stored as magnitudes.
                        ContinousEquationValues[j].MusclePressure = Math.Abs(musclepressure_update[i]) ;
                        ContinousEquationValues[j].AirwayPressure = Math.Abs(airwaypressure_update[i]) ;
                        ContinousEquationValues[j].Flow = flow_update[i] * (resistance / 60);

                        // While the last breath is shown, the cursor stays where the slider put
                        // it.
                        if (!lastBreathState)
                        {
                            EOMCursor.XValue = ContinousEquationValues[j].Time;
                            EOMCursor.YValue = ContinousEquationValues[j].Volume;
                        }
                    }
                    eom_current_index = (e.NewValues - ContinousEquationValues.Count) + eom_current_index;
                    for (j = 0; j < eom_current_index; j++, i++)
                    {
                        ContinousEquationValues[j].Volume = volume_update[i] / compliance;
                        ContinousEquationValues[j].MusclePressure = Math.Abs(musclepressure_update[i]);
                        ContinousEquationValues[j].AirwayPressure = Math.Abs(airwaypressure_update[i]);
                        ContinousEquationValues[j].Flow = flow_update[i] * (resistance / 60);
                        if (!lastBreathState)
                        {
                            EOMCursor.XValue = ContinousEquationValues[j].Time;
                            EOMCursor.YValue = ContinousEquationValues[j].Volume;
                        }
                    }
                }
                else
                {
                    for (int i = eom_current_index; i < eom_current_index + e.NewValues; i++)
                    {
                        ContinousEquationValues[i].Volume = volume_update[i - eom_current_index] / compliance;
                        ContinousEquationValues[i].MusclePressure = Math.Abs(musclepressure_update[i - eom_current_index]);
                        ContinousEquationValues[i].AirwayPressure = Math.Abs(airwaypressure_update[i - eom_current_index]);
                        ContinousEquationValues[i].Flow = flow_update[i - eom_current_index] * (resistance / 60);
                        if (!lastBreathState)
                        {
                            EOMCursor.XValue = ContinousEquationValues[i].Time;
                            EOMCursor.YValue = ContinousEquationValues[i].Volume;
                        }
                    }
                    eom_current_index = e.NewValues + eom_current_index;

                 
                }
                // The helpers show the sample just written; after an exact wrap the index is 0 and
                // slot 0 is used, since there is no slot −1.
                if (!lastBreathState)
                {
                    if (eom_current_index == 0)
                    {
                        this.PistonPosition = ContinousEquationValues[eom_current_index].Volume;
                        // Example: stored flow 10 with resistance 20 gives raw flow 30; with PIF
                        // 60 and PEF 45 the arrow is at 0.5.
                        this.RelFlowArrowPosition = ContinousEquationValues[eom_current_index].Flow / (resistance / 60) / Math.Max(BreathByBreathValues.PIF, BreathByBreathValues.PEF);
                        this.AbsFlowArrowPosition = ContinousEquationValues[eom_current_index].Flow;
                        this.PressureArrowPosition = ContinousEquationValues[eom_current_index].MusclePressure + ContinousEquationValues[eom_current_index].AirwayPressure - 1;
                    }
                    else
                    {
                        this.PistonPosition = ContinousEquationValues[eom_current_index - 1].Volume;
                        this.RelFlowArrowPosition = ContinousEquationValues[eom_current_index - 1].Flow / (resistance / 60) / Math.Max(BreathByBreathValues.PIF, BreathByBreathValues.PEF);
                        this.AbsFlowArrowPosition = ContinousEquationValues[eom_current_index - 1].Flow;
                        this.PressureArrowPosition = ContinousEquationValues[eom_current_index-1].MusclePressure + ContinousEquationValues[eom_current_index-1].AirwayPressure - 1;

                    }
                }
            }));
           
            
        }

        /// <summary>
        /// Time of the last breath-by-breath update that was fully processed.
        /// </summary>
        DateTime lastBBBUpdateTime = DateTime.Now;
        /// <summary>
        /// Handles per-breath values, at most one update per 200 ms: fills BreathByBreathValues,
        /// mirrors the simulator rate to the manikin unless a skip token is pending, captures the
        /// last breath in equation-of-motion mode, and shows the over-pressure warning.
        /// </summary>
        private void UpdateBBBData(object sender, NumericEventArgs e)
        {
            // The timestamp is set only at the end, so a dropped update does not extend the wait.
            if ((DateTime.Now - lastBBBUpdateTime).TotalMilliseconds < 200)
            {
                return;
            }
            bool ratesame = false;

            if (e == null || e.Data == null)
            {
                GlobalLogger.Log("BBB Debug", "Empty Data Received");
                return;
            }

            // A pending token means a rate was just sent from the manikin, so this update must not
            // overwrite the manikin with the simulator's older rate.
            if (omitNextTELRAVIOUpdate.Contains("breathsPerMinute_Bounceback")) { this.omitNextTELRAVIOUpdate.Remove("breathsPerMinute_Bounceback"); ratesame = true; }

            // Only the first value of each array is used.
            BreathByBreathValues.BreathNumber = Math.Round(e.Data["BreathNumber"][0]);
            BreathByBreathValues.IToERatio = Math.Round(e.Data["IToERatio"][0], 2);
            BreathByBreathValues.TidalVolume = Math.Round(e.Data["TidalVolume"][0]);
            BreathByBreathValues.PEEP = Math.Round(e.Data["PEEP"][0]);
            BreathByBreathValues.PIP = (int)Math.Round(e.Data["PIP"][0], 0);
            // Outside ISL mode PIP is divided by 100 until it is at most 100: 4500 becomes 45.
            while (BreathByBreathValues.PIP > 100 && !ISLMODE)
            {
                BreathByBreathValues.PIP /= 100;
            }
            // Values above 10000 show as 0.
            if (BreathByBreathValues.PIP > 10000)
            {
                BreathByBreathValues.PIP = 0;
            }
            // A NaN plateau keeps the previous value on display.
            var res = e.Data["PPLAT"][0];
            if (!double.IsNaN(res))
            {
                BreathByBreathValues.PPLAT = Math.Round(res);
            }
            // Above 80 in ISL mode the manikin's rate is shown instead, and lastSetBBB follows it,
            // so no mirroring write results.
            if (ISLMODE && e.Data["BreathRate"][0] > 80)
            {
                this.highRate = true;
                BreathByBreathValues.BreathRate = breathsPerMinute.Value;
                lastSetBBB = breathsPerMinute.Value;

            }
            else
            {
                highRate = false;
                BreathByBreathValues.BreathRate = Math.Round(e.Data["BreathRate"][0]);
            }

            // Rate times tidal volume in litres: 12 breaths and 500 mL give 6.
            BreathByBreathValues.MinuteVentillation = Math.Round(BreathByBreathValues.BreathRate * BreathByBreathValues.TidalVolume / 1000, 2);
            BreathByBreathValues.PIF = Math.Round(e.Data["PIF"][0]);
            BreathByBreathValues.PEF = Math.Round(e.Data["PEF"][0]);
            // Both markers are set before the setter runs, so the manikin's echo matches them in
            // BreathsPerMinute_ValueChanged and is not sent back; the setter only writes while the
            // session is running.
            if (!ratesame)
            {
                if (breathsPerMinute.Value != (int)Math.Round(BreathByBreathValues.BreathRate) || lastSetBBB < 0)
                {
                    lastSetBBB = (int)Math.Round(BreathByBreathValues.BreathRate);

                        lastSetOnDevice = lastSetBBB;

                    BreathsPerMinute = lastSetBBB;
                }
                skipBPMBack++;
            }
            else if ((DateTime.Now - lastSetTime).TotalSeconds <= 5)
            {
                // Within 5 s of a send, a simulator rate that still differs from the one sent, and
                // is not 0, queues another skip so the next update also waits.
                GlobalLogger.Log("BBB Debug", string.Format("REBOUNCE {0}", lastSetOnDevice));

                if ((int)Math.Round(BreathByBreathValues.BreathRate) != lastSetOnDevice &&
                    (int)Math.Round(BreathByBreathValues.BreathRate) != 0)
                {
                    OmitNext("breathsPerMinute_Bounceback");
                }
            }

            // When on, every received array is written to the log.
            if (debugBBB)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in e.Data.Keys)
                {
                    sb.AppendLine("\t" + key + " - " + string.Join(", ", e.Data[key]));
                }

                GlobalLogger.Log("BBB Debug", string.Format("Values:\n{0}", sb));

            }

            

            // In equation-of-motion mode the finished breath is copied unless the last-breath view
            // is open, which keeps the shown breath still; the current index then becomes the next
            // breath's start.
            if (SelectorState)
            {
                if (!lastBreathState && BreathByBreathValues.BreathNumber > 0)
                {
                    UpdateLastBreath();
                }
                newBreathID = eom_current_index;
            }

            // MessageBox.Show is modal and blocks the calling thread until the box is closed.
            if (overPressureCount > 10 && !overPressureWarningSent)
            {
                overPressureCount = 0;
                overPressureWarningSent = true;

                System.Windows.MessageBox.Show("An over-pressure warning was received.\n\nPlease remove any obstructions from the airway.", "Over-Pressure");

            }

            // Marks this update as processed for the 200 ms throttle.
            lastBBBUpdateTime = DateTime.Now;
        }

        bool holdForOne = false;

        bool highRate = false;

        bool debugBBB = false;

        /// <summary>
        /// Copies the samples between newBreathID and eom_current_index into
        /// LastBreathEquationValues, handling the ring wrap, overwriting existing items and then
        /// adding or trimming so the list matches the breath's length.
        /// </summary>
        private void UpdateLastBreath()
        {
            // A start index of 0 or less copies nothing; it is 0 before the first breath-by-breath
            // update in this mode.
            if (newBreathID < 1)
            {
                return;
            }

            try
            {
                bool mainUpdate = true;
                // If effort begins exactly at the start slot, the start moves back one slot so the
                // breath opens on a zero-effort sample.
                if (ContinousEquationValues[newBreathID].MusclePressure != 0 && newBreathID > 0
                    && ContinousEquationValues[newBreathID - 1].MusclePressure == 0)
                {
                    newBreathID -= 1;
                }
                // Not wrapped and longer than the list: overwrite every item, then add the rest
                // with times from the breath start. Start 100, end 250 and 120 items overwrite
                // from slots 100–219 and add slots 220–249.
                if (eom_current_index > newBreathID && eom_current_index - newBreathID > LastBreathEquationValues.Count)
                {
                    mainUpdate = false;
                    for (int i = 0; i < LastBreathEquationValues.Count; i++)
                    {
                        LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i +
                                                                           newBreathID].MusclePressure;
                        LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i +
                                                                           newBreathID].AirwayPressure;
                        LastBreathEquationValues[i].Volume = ContinousEquationValues[i +
                                                                          newBreathID].Volume;
                        LastBreathEquationValues[i].Flow = ContinousEquationValues[i +
                                                                          newBreathID].Flow;
                    }
                    for (int i = newBreathID + LastBreathEquationValues.Count; i < eom_current_index; i++)
                    {
                        LastBreathEquationValues.Add(new EOMWaveData((double)(i - newBreathID) / Settings.DisplayRate, ContinousEquationValues[i].MusclePressure, ContinousEquationValues[i].AirwayPressure,
                                                           ContinousEquationValues[i].Volume, ContinousEquationValues[i].Flow));
                    }
                }
                else if (eom_current_index < newBreathID &&
                         ContinousEquationValues.Count - newBreathID + eom_current_index > LastBreathEquationValues.Count
                )
                {
                    // Wrapped and longer than the list: overwrite from the tail of the ring, then
                    // from slot 0 on through offSet, and add the remaining samples.
                    mainUpdate = false;
                    int offSet = 0;
                    for (int i = 0; i < LastBreathEquationValues.Count; i++)
                    {
                        if (offSet == 0 && i + newBreathID < ContinousEquationValues.Count)
                        {
                            LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i +
                                                                               newBreathID].MusclePressure;
                            LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i +
                                                                               newBreathID].AirwayPressure;
                            LastBreathEquationValues[i].Volume = ContinousEquationValues[i +
                                                                              newBreathID].Volume;
                            LastBreathEquationValues[i].Flow = ContinousEquationValues[i +
                                                                              newBreathID].Flow;
                        }
                        else
                        {
                            LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[offSet].MusclePressure;
                            LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[offSet].AirwayPressure;
                            LastBreathEquationValues[i].Volume = ContinousEquationValues[offSet].Volume;
                            LastBreathEquationValues[i].Flow = ContinousEquationValues[offSet].Flow;

                            offSet++;
                        }
                    }
                    // Breath length across the wrap: 500 slots, start 480 and end 30 give 500 −
                    // 480 + 30 = 50.
                    int last = ContinousEquationValues.Count - newBreathID + eom_current_index;
                    for (int i = newBreathID + LastBreathEquationValues.Count;
                         i < newBreathID + last;
                         i++)
                    {
                        if (i < ContinousEquationValues.Count)
                        {
                            LastBreathEquationValues.Add(new EOMWaveData((double)(i - newBreathID) / Settings.DisplayRate,
                                ContinousEquationValues[i].MusclePressure, ContinousEquationValues[i].AirwayPressure,
                                ContinousEquationValues[i].Volume, ContinousEquationValues[i].Flow));
                        }
                        else
                        {
                            // Indexes past the ring's end wrap back to its start.
                            LastBreathEquationValues.Add(
                                new EOMWaveData((double)(i - newBreathID) / Settings.DisplayRate,
                                    ContinousEquationValues[i - ContinousEquationValues.Count].MusclePressure, ContinousEquationValues[i - ContinousEquationValues.Count].AirwayPressure,
                                    ContinousEquationValues[i - ContinousEquationValues.Count].Volume,
                                    ContinousEquationValues[i - ContinousEquationValues.Count].Flow));
                        }
                    }
                }

                // The breath fits in the existing list: overwrite, then trim the surplus.
                if (mainUpdate)
                {
                    // Wrapped: copy the tail from the start slot, then the head up to the end
                    // slot, and trim to the breath length.
                    if (eom_current_index < newBreathID)
                    {
                        int j = 0;
                        for (int i = 0; i < ContinousEquationValues.Count - newBreathID; i++)
                        {
                            LastBreathEquationValues[i].Volume = ContinousEquationValues[i +
                                                                               newBreathID].Volume;
                            LastBreathEquationValues[i].MusclePressure = ContinousEquationValues[i +
                                                                                  newBreathID].
                                MusclePressure;
                            LastBreathEquationValues[i].AirwayPressure = ContinousEquationValues[i +
                                                                                  newBreathID].
                                AirwayPressure;
                            LastBreathEquationValues[i].Flow = ContinousEquationValues[i +
                                                                              newBreathID].
                                Flow;
                            j++;
                        }

                        for (int i = 0; i < eom_current_index; i++)
                        {
                            LastBreathEquationValues[i + j].Volume = ContinousEquationValues[i].Volume;
                            LastBreathEquationValues[i + j].MusclePressure = ContinousEquationValues[i].
                                MusclePressure;
                            LastBreathEquationValues[i + j].AirwayPressure =
                                ContinousEquationValues[i].AirwayPressure;
                            LastBreathEquationValues[i + j].Flow = ContinousEquationValues[i].Flow;
                        }

                        var last = ContinousEquationValues.Count - newBreathID + eom_current_index;
                        while (last < LastBreathEquationValues.Count)
                        {
                            LastBreathEquationValues.RemoveAt(LastBreathEquationValues.Count - 1);
                        }
                    }
                    else
                    {
                        // Not wrapped: copy the breath and remove items beyond its length.
                        if (LastBreathEquationValues.Count > 0)
                        {
                            for (int i = 0; i < eom_current_index - newBreathID; i++)
                            {
                                LastBreathEquationValues[i].MusclePressure =
                                    ContinousEquationValues[i +
                                                            newBreathID].
                                        MusclePressure;
                                LastBreathEquationValues[i].AirwayPressure =
                                 ContinousEquationValues[i +
                                                        newBreathID].
                                    AirwayPressure;
                                LastBreathEquationValues[i].Volume = ContinousEquationValues[i +
                                                                                  newBreathID].Volume;
                                LastBreathEquationValues[i].Flow = ContinousEquationValues[i +
                                                                                  newBreathID].Flow;
                            }

                            while (eom_current_index - newBreathID < LastBreathEquationValues.Count)
                            {
                                LastBreathEquationValues.RemoveAt(LastBreathEquationValues.Count - 1);
                            }
                        }
                    }
                }

                // Runs on the UI thread; the slider setter calls MoveLastBreath(0), so the helpers
                // jump to the breath's first sample.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LastBreathSliderPosition = 0;
                    OnPropertyChanged("LastBreathSliderPosition");
                }));
            }
            catch (Exception ex)
            {
                GlobalLogger.Log("EOM Debug", "Exception: " + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves the piston, arrows and cursor to the last-breath sample at a slider position given
        /// in percent; waits at most 2 s for the mutex and gives up with a log entry.
        /// </summary>
        private void MoveLastBreath(double position)
        {
            if (!lastBreathMutex.WaitOne(2000))
            {
                GlobalLogger.Log("MONITOR DEBUG", "MLB Wait Failed!");
                return;
            }
            // 50% of 80 samples gives index 40; 100% gives 80, which the clamp below lowers to 79.
            // An empty list makes the index −1, and the access throws into the catch.
            int tmp = (int)Math.Round(position / 100 * LastBreathEquationValues.Count);

            try
            {
                double resistance = Convert.ToDouble(paremeter_handler.Modules["(lung_model)"].Variables["r_trachea_in"].Value, CultureInfo.InvariantCulture);

                if (tmp >= LastBreathEquationValues.Count)
                {
                    tmp = LastBreathEquationValues.Count - 1;
                }

                this.PistonPosition = LastBreathEquationValues[tmp].Volume;
                this.RelFlowArrowPosition = LastBreathEquationValues[tmp].Flow / (resistance / 60) / Math.Max(BreathByBreathValues.PIF, BreathByBreathValues.PEF);
                this.AbsFlowArrowPosition = LastBreathEquationValues[tmp].Flow;
                this.PressureArrowPosition = LastBreathEquationValues[tmp].MusclePressure + LastBreathEquationValues[tmp].AirwayPressure - 1;
                // The cursor moves to that sample's time within the breath.
                EOMCursor.XValue = LastBreathEquationValues[tmp].Time;
            }
            catch (Exception ex)
            {
                GlobalLogger.Log("Monitor Debug", "Exception (MLB): " + ex.Message + "\n\n" + ex.StackTrace);
            }
            finally
            {
                lastBreathMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Returns per-sample differences times DisplayRate as previous minus current, so a rising
        /// signal gives negative values: at rate 50 with values 10 and 12 and a last value of 9,
        /// the result is −50 and −100.
        /// </summary>
        private double[] Derivate(double[] AntiDerivative, double LastValue)
        {
            double[] Derivative = new double[AntiDerivative.Length];

            // D[1] = f[1] - T[0] (last value)
            Derivative[0] = Settings.DisplayRate * (LastValue - AntiDerivative[0]);

            // D[2..n] = f[2] - f[1] ...
            for (int i = 1; i < Derivative.Length; i++)
                Derivative[i] = Settings.DisplayRate * (AntiDerivative[i - 1] - AntiDerivative[i]);

            return Derivative;
        }

        /// <summary>
        /// Event-handler signature so it can be hooked to a closing event; closes the data pipe.
        /// </summary>
        public void EndViewModel(object sender, EventArgs e)
        {
            datapipe.Close();
        }

    }
}

/*
 * Connects the plugin to a data pipe and exposes lung-model settings to a view. A static
 * constructor reads a registry mode once per process into ISLMODE. The instance constructor builds
 * the view selector and, optionally, a manikin handler. It then starts a background thread that
 * opens the pipe, wires up the handlers and connects LungModelHandler. StepsPerChange is kept in
 * sync with the lung-model variable "steps_per_change" in both directions. ViewHandle switches
 * between a simple and a detailed view from a toggle switch.
 */
using LaerdalSimulatorAPI;
using Microsoft.Win32;
using PipeConnector;
using PipeConnector.ClientDataHandler;
using System;
using System.ComponentModel;
using System.Windows.Input;
using ToggleSwitch;
using System.Globalization;

namespace Plugin_ASLLungModel {
    public class InteractivePhysiologyViewModel : INotifyPropertyChanged  
    {
        /// <summary>
        /// Set by the static constructor from the registry; while true, GetSimType reports every
        /// manikin type except UNKNOWN as "Adult".
        /// </summary>
        public static bool ISLMODE = true;
        private PipeClient datapipe;
        public MainHandler main_handler;
        private LaerdalHandler laerdalHandler;
        private int _maxResistance, _maxCompliance;

        static InteractivePhysiologyViewModel()
        {
            GetDeviceType();
        }

        static void GetDeviceType()
        {
            // CreateSubKey opens the key or creates it, so the read also works on a first run. A
            // missing Mode value defaults to "ISL", so ISLMODE stays true unless Mode holds some
            // other value.
            using (RegistryKey altaLorKey = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                string deviceType = altaLorKey.GetValue("Mode", "ISL") as string;
                if (deviceType == "ISL")
                {
                    ISLMODE = true;
                    return;
                }
                ISLMODE = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(PropertyChangedEventArgs e) 
        {
            PropertyChanged?.Invoke(this, e);
        }

        public ICommand CheckCommand { get; internal set; }

        public LungModelHandler LungModelHandler { get; set; } 

        public ViewHandle SelectorHandle { get; set; }

        private int _stepsPerChange = 1;
        public int StepsPerChange
        {
            get { return _stepsPerChange; }
            set 
            {
                _stepsPerChange = value;
                // LungModelHandler is only assigned on the background thread after the pipe
                // starts. Until then, or if the start failed, the setter only stores the value and
                // notifies.
                if (LungModelHandler?.Parameters != null)
                {
                    LungModelHandler.Parameters.Modules["(lung_model)"].Variables["steps_per_change"].Value = value.ToString(CultureInfo.InvariantCulture);
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepsPerChange)));
            }
        }

        public int MaxResistance 
        {
            get { return _maxResistance; }
            set 
            { 
                _maxResistance = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxResistance)));
            }
        }

        public int MaxCompliance 
        {
            get { return _maxCompliance; }
            set
            {
                _maxCompliance = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaxCompliance)));
            }
        }

        readonly int adultMaxC = 250, infantMaxC = 15;
        readonly int adultMaxR = 157, infantMaxR = 250;

        public InteractivePhysiologyViewModel(bool LaerdalEnvironment = false) 
        {
            SelectorHandle = new ViewHandle();

            if (LaerdalEnvironment)
            {
                laerdalHandler = new LaerdalHandler();
            }

            datapipe = new PipeClient();
            // Pipe start-up and handler wiring run off the calling thread, so the constructor
            // returns without waiting and creates CheckCommand right away.
            System.Threading.Thread d = new System.Threading.Thread(DataPipeThread);
            d.Start();

            CreateCheckCommand();
        }

        private void CreateCheckCommand()
        {

            CheckCommand = new RelayCommand(new Action<object>(SelectorHandle.SelectorHandle));
        }


        private void DataPipeThread()
        {
            // On failure the thread returns before main_handler and LungModelHandler are assigned,
            // so both stay null.
            var startWorked = datapipe.Start("ASLLungModel");
            if (!startWorked)
            {
                System.Diagnostics.Trace.TraceError("Could not start the PipeClient for the ASL 5000 connection");
                return;
            }

            // Reading runs on its own thread, started before MainHandler is built over the same
            // pipe.
            new System.Threading.Thread(datapipe.ReadData).Start();
            
            main_handler = new MainHandler(datapipe);

            // Only set when the constructor was called with LaerdalEnvironment true. Its
            // ManikinType changes are forwarded to LungModelHandler.
            if (laerdalHandler != null)
            {
                main_handler.AssignSpecificHandler(laerdalHandler);

                laerdalHandler.SubscribeType();
                laerdalHandler.InvokeConnection();

                laerdalHandler.PropertyChanged += LaerdalHandler_PropertyChanged;
            }
            
            LungModelHandler = new LungModelHandler();

            LungModelHandler.Connect(main_handler);

            // Pauses one second after Connect, before Parameters is indexed by module and variable
            // name below.
            System.Threading.Thread.Sleep(1000);

            //init code
            var steps_control = LungModelHandler.Parameters.Modules["(lung_model)"].Variables["steps_per_change"];
            // Updates StepsPerChange whenever the lung-model variable changes.
            steps_control.ValueChanged += UpdateStepsPerChange;


            // Raised from the background thread, so listeners learn of the new LungModelHandler on
            // that thread.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(LungModelHandler)));
        }



        private void LaerdalHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LaerdalHandler.ManikinType))
            {
                var actualType = GetSimType(laerdalHandler.ManikinType);
                LungModelHandler.ManikinType = actualType;
            }
        }

        void UpdateStepsPerChange(object sender, EventArgs e)
        {
            // Writes the backing field instead of the property, so the value is not written back
            // to the variable. For example, a variable value of "3" sets _stepsPerChange to 3 and
            // only raises the notification.
            _stepsPerChange = System.Convert.ToInt32(LungModelHandler.Parameters.Modules["(lung_model)"].Variables["steps_per_change"].Value, CultureInfo.InvariantCulture);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepsPerChange)));
        }

        /// <summary>
        /// Has an EventHandler signature, so it can be attached to a closing event; it closes the
        /// pipe client.
        /// </summary>
        public void EndViewModel(object sender, EventArgs e) {
            datapipe.Close();
        }

        /// <summary>
        /// The order of checks matters. UNKNOWN returns "Unknown" even in ISL mode; after that, ISL
        /// mode returns "Adult" for any value. For example, CHILD gives "Adult" when ISLMODE is
        /// true and "Pediatric" when it is false.
        /// </summary>
        public string GetSimType(ManikinNameEnum manikinEnum)
        {
            if (manikinEnum == ManikinNameEnum.UNKNOWN) 
            {
                return "Unknown";
            }

            // Since we cannot be certain of the type, we set it to adult if we are in ISL mode.
            if (ISLMODE || manikinEnum == ManikinNameEnum.ADULT || manikinEnum == ManikinNameEnum.ADULTCHEST || manikinEnum == ManikinNameEnum.ADULTBASICONLY || manikinEnum == ManikinNameEnum.ADULTWITHSTAND || manikinEnum == ManikinNameEnum.HHSADULTWITHSTAND) 
            {
                return "Adult";
            }

            if (manikinEnum == ManikinNameEnum.CHILD) 
            {
                return "Pediatric";
            }

            if (manikinEnum == ManikinNameEnum.INFANT || manikinEnum == ManikinNameEnum.NEWBORN || manikinEnum == ManikinNameEnum.SMARTBABYCPR || manikinEnum == ManikinNameEnum.SMARTBABYLEGO)
            {
                return "Baby";
            }
            // Any enum value not listed above falls through to this string.
            return "Uknown";
        }
    }

    /// <summary>
    /// Holds the flag that selects the simple or the detailed view and notifies the view when it
    /// changes.
    /// </summary>
    public class ViewHandle : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged?.Invoke(this, e);
        }
     
        private bool _simpleView = true;
        public bool SimpleView 
        {
            get { return _simpleView; }
            set 
            {
                _simpleView = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SimpleView)));
            }
        }


        /// <summary>
        /// Called through CheckCommand with the toggle switch as its parameter. A checked switch
        /// sets SimpleView to false, and an unchecked one sets it to true.
        /// </summary>
        public void SelectorHandle(object sender)
        {
            var switchbutton = sender as HorizontalToggleSwitch;
            if (switchbutton.IsChecked)
            {
                SimpleView = false;
                return;
            }
            SimpleView = true;
        }
    }


}

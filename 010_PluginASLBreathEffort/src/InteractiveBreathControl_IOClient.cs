/*
 * Connects the breath-effort dials to a remote parameter service over a named pipe and keeps both
 * sides in step. Each constructor starts a background thread that opens the pipe, subscribes to
 * lung_model and spont_breath variables, and waits until both modules have arrived. It then wires
 * each slider model both ways: settled local changes are written out and closed with EndSet, and
 * remote variable changes are pushed into the sliders. Static state holds the device mode, read
 * once from the registry, and the rate dial used for direct updates. Manikin type and a zero
 * respiration rate adjust the limits and the effort handler.
 */
using System;
using System.Linq;
using System.Timers;
using System.Data;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.IO.Pipes;
using System.Windows.Input;
using System.Security.Principal;
using System.Runtime.Serialization.Formatters.Binary;
using Syncfusion.Windows.Shared;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using Syncfusion.Windows.Controls;
using System.Windows.Controls;
using System.ComponentModel.Design;
using HelperLibrary;
using System.Linq.Expressions;
using System.Threading;

namespace Plugin_ASLBreathEffort
{
    public class InteractiveControlViewModel : INotifyPropertyChanged
    {
        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }
        #endregion
        /// <summary>
        /// Set by the Simple view's constructor. When it is non-null, inbound remote rate changes
        /// are also written straight onto this dial.
        /// </summary>
        public static RadialSlider RateControl = null;
        /// <summary>
        /// Chosen once by the static constructor. It is true unless the registry Mode value is
        /// something other than the string "ISL". When true, it overrides the manikin-based limits
        /// and the MaxPmus getter.
        /// </summary>
        public static Boolean ISLMODE = true;

        static InteractiveControlViewModel()
        {
            GetDeviceType();
        }

        static void GetDeviceType()
        {
            // CreateSubKey opens the key for writing and creates it when absent, so on a first run
            // there is no Mode value and the default "ISL" applies. A non-string value makes the
            // as cast null, which selects non-ISL mode.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\AltaLor Medical\\ALMSupport", true))
            {
                if (key.GetValue("Mode", "ISL") as string == "ISL")
                {
                    ISLMODE = true;
                    return;
                }
                ISLMODE = false;
            }
        }

        /// <summary>
        /// Started and read on background threads from DataPipeThread; both EndViewModel overloads
        /// close it.
        /// </summary>
        PipeConnector.PipeClient datapipe;
        Dictionary<String, RadialSliderProperties>[] control_models;
        public BreathEffortHandler Effort { get; set; }
        public PipeConnector.ClientDataHandler.MainHandler main_handler;
        public PipeConnector.ClientDataHandler.ParameterHandler parameter_handler;
        public PipeConnector.ClientDataHandler.LaerdalHandler laerdalHandler = null;
        LaerdalSimulatorAPI.IManikin manikin = null;
        /// <summary>
        /// True while the manikin reports zero breaths per minute. While it is set,
        /// UpdateparameterData does not send breathing_rate.
        /// </summary>
        bool setPassiveByRate = false;
        LaerdalSimulatorAPI.IParameterAppValue<Int32> breathsPerMinute;
        int _stepsPerChange = 1;
        /// <summary>
        /// Set just before this side writes breathing_rate, so that
        /// InteractiveControlViewModel_ValueChanged ignores the next rate event once.
        /// </summary>
        bool holdRR = false;
        public int StepsPerChange
        {
            get => _stepsPerChange;
            set
            {
                _stepsPerChange = value;
                // parameter_handler is assigned on the pipe thread. A set made before the
                // connection is up only stores the field and raises the notification.
                if (parameter_handler != null) {
                    parameter_handler.Modules["(lung_model)"].Variables["steps_per_change"].Value = value.ToString(CultureInfo.InvariantCulture);
                }
                OnPropertyChanged("StepsPerChange");
            }
        }

        bool _enablerate = true;
        public bool EnableRate
        {
            get => _enablerate;
            set
            {
                _enablerate = value;
                OnPropertyChanged("EnableRate");
            }
        }
        double _maxPmus = 100;
        double _maxPmusISL = 50;
        double _maxRR = 80;
        double _tickFrequency = 5;
        public double MaxRR
        {
            get => _maxRR;
            set
            {
                _maxRR = value;
                OnPropertyChanged("MaxRR");
            }
        }

        /// <summary>
        /// In ISL mode the getter returns the fixed 50 and ignores what the setter stored.
        /// Otherwise it returns the stored value, which is 100 until set.
        /// </summary>
        public double MaxPmus
        {
            get
            {
                if (ISLMODE)
                {
                    return _maxPmusISL;
                } else
                {
                    return _maxPmus;
                }
            }
            set
            {
                _maxPmus = value;
                if (_maxPmus == 30)
                {
                    TickFrequency = 5;
                }
                OnPropertyChanged("MaxPmus");
            }
        }
        public double TickFrequency
        {
            // The getter returns 5 whatever was set; the setter only stores the value and
            // notifies.
            get => 5;
            set
            {
                _tickFrequency = value;
                OnPropertyChanged("TickFrequency");
            }
        }

        public InteractiveControlViewModel(Dictionary<String, RadialSliderProperties>[] ControlModels,
            Boolean LaerdalEnvironment = false)
        {
            // The pipe work runs on its own thread, so the constructor returns without waiting for
            // the remote modules.
            this.datapipe = new PipeConnector.PipeClient
            {
            };
            if (LaerdalEnvironment)
            {
                // The manikin-type handler exists only in this environment. DataPipeThread
                // attaches it to the main handler and listens for its ManikinType changes.
                this.laerdalHandler = new PipeConnector.ClientDataHandler.LaerdalHandler();
            }
            this.control_models = ControlModels;
            var data_pipe_thread = new Thread(new ThreadStart(this.DataPipeThread));
            data_pipe_thread.Start();

            this.Effort = new BreathEffortHandler();
            this.Effort.ComputeEffort();
            // Every slider model in every dictionary feeds its debounced NewData to the effort
            // handler. DataPipeThread adds the outgoing parameter writes later.
            foreach (var dict in ControlModels)
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.NewData += this.Effort.UpdateData;
                }
            }
        }

        /// <summary>
        /// Raised by the handler that DataPipeThread attaches. For example, a Baby type outside ISL
        /// mode gives MaxPmus 30 and MaxRR 100. Pediatric and Unknown leave both limits unchanged.
        /// </summary>
        private void LaerdalHandler_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ManikinType")
            {
                string mtype = GetSimType(this.laerdalHandler.ManikinType);
                if (ISLMODE)
                {
                    this.MaxPmus = 60;
                    this.MaxRR = 80;
                } else if (mtype == "Adult")
                {
                    this.MaxPmus = 60;
                    this.MaxRR = 80;
                }
                else if (mtype == "Baby")
                {
                    this.MaxPmus = 30;
                    this.MaxRR = 100;
                }
            }
            
        }

        /// <summary>
        /// Manikin-hosted variant. It creates no type handler, but it watches the manikin's
        /// respiration rate, and DataPipeThread then also subscribes four further lung_model
        /// variables.
        /// </summary>
        public InteractiveControlViewModel(Dictionary<String, RadialSliderProperties>[] ControlModels,
            LaerdalSimulatorAPI.IManikin Manikin)
        {
            this.datapipe = new PipeConnector.PipeClient
            {
            };

            this.control_models = ControlModels;
            var data_pipe_thread = new Thread(new ThreadStart(this.DataPipeThread));
            data_pipe_thread.Start();
            Effort = new BreathEffortHandler();
            this.manikin = Manikin;
            this.Effort.ComputeEffort();

            this.breathsPerMinute = this.manikin.GetParameterAppValue<Int32>("Laerdal.Response.Respiration.RR_BreathsPerMinute");
            this.breathsPerMinute.ValueChanged += BreathsPerMinute_ValueChanged;
            foreach (var dict in ControlModels)
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.NewData += this.Effort.UpdateData;
                }
            }
        }

        /// <summary>
        /// A zero rate puts the effort into a passive state by setting InspPressure to 0 and blocks
        /// outgoing breathing_rate writes. Any other event, a repeated zero included, clears the
        /// flag.
        /// </summary>
        private void BreathsPerMinute_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.breathsPerMinute.Value == 0 && !this.setPassiveByRate)
            {
                ASLFileHandler.GlobalLogger.Log("RRX Handler", "ZERO RR");
                this.setPassiveByRate = true;
                this.Effort.InspPressure = 0;
            }
            else
            {
                this.setPassiveByRate = false;
            }
        }

        /// <summary>
        /// Runs on its own thread. If the pipe named ASLBreathEffort cannot start, it writes to the
        /// console and returns, leaving main_handler and parameter_handler null.
        /// </summary>
        void DataPipeThread()
        {
            if (!this.datapipe.Start("ASLBreathEffort"))
            {
                Console.WriteLine("InteractiveBreathControl DPT ERROR");
                return;
            }
            // Reading runs on a further thread so that this one can go on to subscribe.
            var dataconnectionthread1 = new Thread(this.datapipe.ReadData);
            dataconnectionthread1.Start();

            this.main_handler = new PipeConnector.ClientDataHandler.MainHandler(this.datapipe);
            this.parameter_handler = new PipeConnector.ClientDataHandler.ParameterHandler(this.main_handler);
            if (laerdalHandler != null)
            {
                this.main_handler.AssignSpecificHandler(this.laerdalHandler);
                this.laerdalHandler.SubscribeType();
                this.laerdalHandler.InvokeConnection();
                this.laerdalHandler.PropertyChanged += LaerdalHandler_PropertyChanged;
            }
            if (this.manikin != null)
            {
                this.parameter_handler.Subscribe("(lung_model)", new string[] {"r_trachea_in", "r_trachea_out", "c_left_s0_a1", 
                    "c_right_s0_a1" }, Handle: true);
            }
            this.parameter_handler.Subscribe("(lung_model)", new string[] { "steps_per_change" }, Handle: true);
            this.parameter_handler.Subscribe("(spont_breath)", new string[] { "breathing_rate",
                "spont_pause_percent","spont_insp_pressure","spont_exp_pressure",
                "insp_rise", "insp_hold", "insp_release",
                "exp_rise", "exp_hold", "exp_release" }, Handle: false);
            this.parameter_handler.SendSubscription();

            // Polls every 200 ms until both modules exist, because the indexing below needs both
            // keys. If they never arrive, this thread waits indefinitely.
            while (!(this.parameter_handler.Modules.ContainsKey("(lung_model)") && this.parameter_handler.Modules.ContainsKey("(spont_breath)")))
            {
                { Thread.Sleep(200);}
            }

            // Remote steps_per_change changes update the field without sending the value back.
            this.parameter_handler.Modules["(lung_model)"].Variables["steps_per_change"].ValueChanged += this.UpdateStepsPerChange;
            this.parameter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].ValueChanged += this.InteractiveControlViewModel_ValueChanged;
            foreach (var dict in control_models)
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.NewData += this.UpdateparameterData;
                    kvp.Value.UpdateProfile += this.Effort.UpdateData;
                    // Each dictionary key must be one of the spont_breath variables subscribed
                    // above. A remote change then calls that slider's SetValue, which does not
                    // raise NewData, so the value is not echoed back.
                    this.parameter_handler.Modules["(spont_breath)"].Variables[kvp.Key].ValueChanged += kvp.Value.SetValue;
                }
            }
            // An inspiratory pressure of zero disables the rate control through CheckDisableRate.
            this.parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].ValueChanged += CheckDisableRate;

        }

        private void InteractiveControlViewModel_ValueChanged(object sender, EventArgs e)
        {
            //This handles inbound remote changes from external sources
            //we need to inhibit if event is triggered internally by a setrr call
            if (this.holdRR)
            {
                this.holdRR = false;
                return;
            }
            // The incoming value is parsed as a double and truncated, so "12.7" becomes 12.
            Int32 new_rate = (int)Convert.ToDouble((sender as VariableData).Value, System.Globalization.CultureInfo.InvariantCulture);
            // Only when this differs from the stored rate parsed as an integer is it written back
            // with EndSet and shown on the rate dial.
            if (Int32.Parse(this.parameter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].Value) != new_rate)
            {
                this.parameter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].Value = new_rate.ToString();
                this.parameter_handler.EndSet();
                if (RateControl != null)
                {
                    ASLFileHandler.GlobalLogger.Log("RR Handler", "Direct Set");
                    RateControl.viewmodel.SetValue(new_rate.ToString());
                }
            }
        }

        /// <summary>
        /// EnableRate follows the inspiratory pressure. A value that truncates to 0, such as "0.4",
        /// disables the rate control; any other value enables it.
        /// </summary>
        private void CheckDisableRate(object sender, EventArgs e)
        {
            VariableData data = sender as VariableData;
            Int32 value = (int)Convert.ToDouble(data.Value, CultureInfo.InvariantCulture);
            if (data.Variable == "spont_insp_pressure") 
            {
                if (value == 0)
                {
                    EnableRate = false;
                }
                else
                {
                    EnableRate = true;
                }
            }
        }
        /// <summary>
        /// Runs on the slider's timer thread once its value has settled. A breathing rate below 3
        /// is raised to 3, for example 1 becomes 3. Because that sets SliderValue again, the timer
        /// restarts and the value 3 arrives here a second time.
        /// </summary>
        void UpdateparameterData(Object sender, EventArgs e)
        {
            RadialSliderProperties slider = sender as RadialSliderProperties;
            if (slider.VariableName == "breathing_rate")
            {
                if (slider.SliderValue < 3)
                {
                    slider.SliderValue = 3;
                }
            }
            if (slider.VariableName == "breathing_rate")
            {
                // This makes the echo of the write below be ignored once.
                this.holdRR = true;
                ASLFileHandler.GlobalLogger.Log("RR Handler", string.Format("In HoldRR Block with {0}", slider.SliderValue));
                // While the manikin reports a zero rate, the dial still moves but the rate is not
                // sent.
                if (!this.setPassiveByRate)
                {
                    this.parameter_handler.Modules["(spont_breath)"].Variables[slider.VariableName].
                        Value = slider.SliderValue.ToString(CultureInfo.InvariantCulture);
                    this.parameter_handler.EndSet();
                }
            }
            else
            {
                this.parameter_handler.Modules["(spont_breath)"].Variables[slider.VariableName].
                    Value = slider.SliderValue.ToString(CultureInfo.InvariantCulture);
                    this.parameter_handler.EndSet();
            }
        }
        /// <summary>
        /// Writes the backing field rather than StepsPerChange, so the remote value is not sent
        /// back out.
        /// </summary>
        void UpdateStepsPerChange(object sender, EventArgs e) {
            this._stepsPerChange = System.Convert.ToInt32(this.parameter_handler.Modules["(lung_model)"].Variables["steps_per_change"].Value, CultureInfo.InvariantCulture);
            OnPropertyChanged("StepsPerChange");
        }

        /// <summary>
        /// Both overloads only close the pipe; this one has an event-handler signature.
        /// </summary>
        public void EndViewModel(object sender, EventArgs e)
        {
            this.datapipe.Close();
        }

        public void EndViewModel()
        {
            this.datapipe.Close();
        }

        /// <summary>
        /// Maps manikin models to the size names that LaerdalHandler_PropertyChanged compares.
        /// NO_NAME counts as Adult, and the newborn model maps to Pediatric, which gets no limit
        /// change there.
        /// </summary>
        public string GetSimType(LaerdalSimulatorAPI.ManikinNameEnum manikinEnum)
        {
            if (manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.Unknown)
            {
                return "Unknown";
            }

            if (manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.LittleJunior || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.SimManAlpha || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.SimMan3G || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.SimMan3G_ACLS|| 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.NO_NAME)
            {
                return "Adult";
            }

            if (manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.SimNewBorn)
            {
                return "Pediatric";
            }

            if (manikinEnum== LaerdalSimulatorAPI.ManikinNameEnum.SimBaby || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.PediaSIM || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.FourYearOldPediatricShortAirway || 
                manikinEnum == LaerdalSimulatorAPI.ManikinNameEnum.SmartBaby)
            {
                return "Baby";
            }

            return "Uknown";

        }
    }

    
    /// <summary>
    /// Message output with two implementations: a WPF message box and a console line.
    /// </summary>
    public interface IMessages
    {
        void ShowMessage(string message);
    }
    class WpfMessages: IMessages
    {
        public void ShowMessage(string message)
        {
            System.Windows.MessageBox.Show(message);
        }
    }
    class ConsoleMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}

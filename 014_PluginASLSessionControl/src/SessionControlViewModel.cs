/*
 * Runs a device session through a named pipe and keeps the manikin's session events and lung mode
 * in step with it. A static constructor reads the device mode from the current user's registry
 * once per process. Each instance then builds a manikin, subscribes to its start and pause events
 * and opens the pipe on a background thread. Commands forward to SessionHandler and also trigger
 * the manikin's start event, and the ignore flags stop that trigger from being acted on twice. The
 * manikin and the mode flags are static, so every instance shares them.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using PipeConnector;
using PipeConnector.ClientDataHandler;
using PipeConnector.ErrorDataHandler;
using PipeConnector.GeneralDataHandler;
using System.Threading;
using System.Windows.Input;
using System.Net;
using System.ComponentModel;
using LaerdalSimulatorAPI;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace Plugin_ASLSessionControl
{
    public class SessionControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// True unless the registry value Mode exists and holds something other than "ISL".
        /// </summary>
        public static bool ISLMODE = true;
        /// <summary>
        /// Set only by DataPipeThread when the manikin's address is the loopback text. While it is
        /// true, the start, simulate and end paths leave the lung mode untouched.
        /// </summary>
        public static bool LOCAL_MANIKIN_IP = false;
        private ManikinNameEnum[] supportedTypes;
        private PipeConnector.PipeClient datapipe;
        private MainHandler main_handler;
        /// <summary>
        /// Static, so each new view model replaces the manikin that every other instance sees.
        /// </summary>
        public static IManikin manikin;
        private IParameterAppEventBool pauseEvent, startEvent;
        private IParameterAppValue<int> lungMode;
        private static bool MESSAGE_NotifiedIP = false, MESSAGE_NotifiedConnection = false;
        public event PropertyChangedEventHandler PropertyChanged;

        private static int baseLungMode = 0;
        /// <summary>
        /// Set just before this class triggers the manikin event itself. If that event reaches the
        /// handler, the handler skips it once and clears the flag.
        /// </summary>
        private bool ignoreNextPause = false;
        private bool ignoreNextStart = false;

        static SessionControlViewModel()
        {
            GetDeviceType();
        }

        private static void GetDeviceType()
        {
            // CreateSubKey opens the key or creates it if it is absent, so GetValue always has a
            // key to read and falls back to "ISL".
            using (RegistryKey ASLSupportKey = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport"))
            {
                string Mode = ASLSupportKey.GetValue("Mode", "ISL") as string;
                if (Mode == "ISL")
                {
                    ISLMODE = true;
                }
                else
                {
                    ISLMODE = false;
                }
            }
        }
        private void OnPropertyChanged(string Property)
        {
            // Logs only when there is a subscriber, and the log call uses the static manikin,
            // which must already exist.
            if (PropertyChanged != null)
            {
                manikin.AddComment("Property " + Property + " changed.", SessionLog.CorrectnessEnum.debug);
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }

        /// <summary>
        /// Takes the host's manikin with its lung mode and its start and pause events (which then
        /// simulate and pause the device), creates the commands the view binds and connects the
        /// SessionControl pipe on its own thread. In the host's environment the manikin's handler
        /// shares that pipe.
        /// </summary>
        public SessionControlViewModel(bool LaerdalEnvironment)
        {
            datapipe = new PipeConnector.PipeClient();
            SessionHandler = new SessionHandler();
            if (LaerdalEnvironment)
            {
                laerdalHandler = new LaerdalHandler();
            }

            // The manikin must be initialized before its parameters and events are looked up.
            manikin = Tools.CreateManikin(null, null);
            manikin.SetParameterListName("asl");
            manikin.Initialize();
            lungMode = manikin.GetParameterAppValue<int>("External lung mode");
            startEvent = manikin.GetParameterAppEventBool("Session started");
            pauseEvent = manikin.GetParameterAppEventBool("Session paused");
            startEvent.ValueChanged += StartEvent_Triggered;
            pauseEvent.ValueChanged += PauseEvent_Triggered;

            CreateConnectionCommand();
            CreateSimulateCommand();
            CreatePauseSimulationCommand();
            CreateEndSimulationCommand();
            CreateConfigureCommand();

            // The constructor returns without waiting, so main_handler stays null and the pipe may
            // not be open until DataPipeThread gets past Start.
            new Thread(DataPipeThread).Start();
        }

        public SessionHandler SessionHandler { get; set; }
        public LaerdalHandler laerdalHandler { get; set; }
        public ICommand ConnectionCommand { get; internal set; }
        public ICommand SimulateCommand { get; internal set; }
        public ICommand PauseSimulationCommand { get; internal set; }
        public ICommand EndSimulationCommand { get; internal set; }
        public ICommand ConfigureCommand { get; internal set; }

        public int LungMode
        {
            get { return lungMode.Value; }
            set
            {
                // Outside ISL mode, assignments are dropped silently and the getter keeps
                // reporting the manikin's current value.
                if (ISLMODE)
                {
                    manikin.AddComment(string.Format("Setting External Lung Mode to {0}.", value), SessionLog.CorrectnessEnum.debug);
                    lungMode.Value = value;
                }
            }
        }

        private void PauseEvent_Triggered(object sender, PropertyChangedEventArgs e)
        {
            // The flag is cleared whether or not the pause was acted on, so it suppresses exactly
            // one event.
            if (!ignoreNextPause)
            {
                manikin.AddComment("TELRAVIO pausing Simulation on " + (ISLMODE == true ? "ALM Device" : "ASL5000") + ".", SessionLog.CorrectnessEnum.debug);
                SessionHandler.PauseSimulation();
            }
            ignoreNextPause = false;
        }

        private void StartEvent_Triggered(object sender, PropertyChangedEventArgs e)
        {
            if (!ignoreNextStart)
            {
                // Here the state must equal Connected, unlike the commands below, which also
                // accept later states. Only the log entry and the switch to lung mode 3 depend on
                // it; Simulate is sent in any state.
                if (SessionHandler.State == ConnectionState.Connected)
                {
                    manikin.AddComment("TELRAVIO starting Simulation on " + (ISLMODE == true ? "ALM Device" : "ASL5000") + ".", SessionLog.CorrectnessEnum.debug);
                    if (!LOCAL_MANIKIN_IP)
                    {
                        LungMode = 3; //Auto
                    }
                }
                
                SessionHandler.Simulate();
            }
            ignoreNextStart = false;
        }

        /// <summary>
        /// The pipe must start before the reader thread and MainHandler use it, and a failed start
        /// is logged and ends this thread. Announce comes last, after any manikin address has been
        /// sent.
        /// </summary>
        private void DataPipeThread()
        {
            if (!datapipe.Start("SessionControl"))
            {
                Console.WriteLine("Could not start the PipeClient for the ASL 5000 connection");
                return;
            }
            new Thread(datapipe.ReadData).Start();
            main_handler = new MainHandler(datapipe);
            main_handler.AssignSpecificHandler(SessionHandler);

            if (laerdalHandler != null)
            {
                main_handler.AssignSpecificHandler(laerdalHandler);
                laerdalHandler.InvokeConnection();
                laerdalHandler.SubscribeType();

                if (ISLMODE)
                {
                    System.Net.IPAddress myIPAddress = manikin.GetServerAddress();
                    if (myIPAddress != null)
                    {
                        if (myIPAddress.ToString() == "127.0.0.1")
                        {
                            LOCAL_MANIKIN_IP = true;
                        }
                        SessionHandler.SendManikinIP(myIPAddress);
                    }
                }
            }
            SessionHandler.Announce();
        }

        private void CreateConnectionCommand()
        {
            ConnectionCommand = new RelayCommand(o =>ConnectionExecute(o));
        }
        public void ConnectionExecute(object IsChecked)
        {            
            // IsChecked must be a boxed bool: null throws NullReferenceException and any other
            // type throws InvalidCastException.
            if ((bool)IsChecked)
            {
                // The three connect paths differ in order. With the host handler in ISL mode, the
                // address is sent first and the device is queried after a pause. With the host
                // handler outside ISL mode, it connects and then queries. Without the host
                // handler, the device is queried before connecting.
                if (laerdalHandler != null)
                {
                    if (ISLMODE)
                    {
                        MESSAGE_NotifiedConnection = true;
                        manikin.AddComment("Connecting to integrated ALM device.", SessionLog.CorrectnessEnum.debug);
                        ConfigureIPAddress();
                        // Connect is skipped only when the lowered manikin type name equals "nurs"
                        // exactly, and the device is still queried.
                        if (manikin.GetManikinType().ToString().ToLower() != "nurs")    //Nursing does not support ASL smart lung
                        {
                            SessionHandler.Connect();
                        }
                        // When this runs from the connect timer or a bound command, this sleep and
                        // the one in ConfigureIPAddress block the UI thread for up to about 600
                        // ms.
                        Thread.Sleep(300);
                        SessionHandler.GetDevice();
                    }
                    else
                    {
                        SessionHandler.Connect();
                        SessionHandler.GetDevice();
                    }
                }
                else
                {
                    SessionHandler.GetDevice();
                    SessionHandler.Connect();
                }
            }
            else
            {
                // Disconnects, resets the lung mode to 0 in ISL mode, then queries the device
                // again.
                SessionHandler.Disonnect();
                if (ISLMODE)
                {
                    LungMode = 0;
                }
                SessionHandler.GetDevice();
            }
        }
        public void ConfigureIPAddress()
        {
            //We will grab the current ip address of the manikin and push it 
            //to the ALM Controller from the plugin.
            try
            {
                // Does nothing unless a manikin exists, it reports an address and ISL mode is on.
                // Any exception, including one from the pipe send, is swallowed.
                if (manikin != null)
                {
                    System.Net.IPAddress myIPAddress = manikin.GetServerAddress();
                    if (myIPAddress != null)
                    {
                        if (ISLMODE)
                        {
                            manikin.AddComment(string.Format("Reporting manikin address {0} to ALM Controller.", myIPAddress), SessionLog.CorrectnessEnum.debug);
                            SessionHandler.SendManikinIP(myIPAddress);
                            Thread.Sleep(300);
                        }
                    }
                }

            }
            catch (Exception) { }
        }

        private void CreateSimulateCommand()
        {
            SimulateCommand = new RelayCommand(o =>
                {
                    // The >= test also accepts any state ordered after Connected in
                    // ConnectionState.
                    if (SessionHandler.State >= ConnectionState.Connected)
                    {
                        manikin.AddComment("Starting Simulation on " + (ISLMODE == true ? "ALM Device" : "ASL5000") + ".", SessionLog.CorrectnessEnum.debug);
                        if (!LOCAL_MANIKIN_IP)
                        {
                            // Here the lung-mode switch is skipped for any type name starting with
                            // "nurs", not only for an exact match.
                            if (manikin.GetManikinType().ToString().ToLower().StartsWith("nurs")==false)
                            {
                                LungMode = 3; //Auto
                            }
                        }
                        SessionHandler.Simulate();
                    }
                    // The manikin start event is triggered even when the device is not connected,
                    // so the manikin session starts regardless.
                    ignoreNextStart = true;
                    startEvent.Trigger();
                });
        }
        private void CreateEndSimulationCommand()
        {
            EndSimulationCommand = new RelayCommand(o =>
                {
                    // Ending while not connected does nothing, either on the device or to the lung
                    // mode.
                    if (SessionHandler.State >= ConnectionState.Connected)
                    {
                        manikin.AddComment("Stopping Simulation on " + (ISLMODE == true ? "ALM Device" : "ASL5000") + ".", SessionLog.CorrectnessEnum.debug);
                        SessionHandler.EndSimulation();
                        if (!LOCAL_MANIKIN_IP)
                        {
                            LungMode = 0; //Manual
                        }
                    }
                });
        }
        private void CreatePauseSimulationCommand()
        {
            PauseSimulationCommand = new RelayCommand(o =>
                {
                    // Pausing is forwarded without a connection check and without touching the
                    // manikin's pause event.
                    manikin.AddComment("Pausing Simulation on " + (ISLMODE == true ? "ALM Device" : "ASL5000") + ".", SessionLog.CorrectnessEnum.debug);
                    SessionHandler.PauseSimulation();
                });
        }

        private void CreateConfigureCommand()
        {


            ConfigureCommand = new RelayCommand(o => ConfigureExecute(o));

        }

        public void ConfigureExecute(object IsChecked)
        {        
            try
            {
                Process proConfig = new Process();

                String Path = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\PeltaBex.exe").GetValue("Path").ToString();
                Path = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                Path = System.IO.Path.Combine(Path, @"Laerdal Medical\TELRAVIO\Plugins\AltaLorMedical");
                // The configurator runs from a fixed folder under the common application data
                // folder. Its standard output is redirected so that readConfigProcOutput receives
                // each line.
                proConfig.StartInfo.FileName = Path + "\\ASLConfigurator.exe";
                proConfig.StartInfo.WorkingDirectory = Path;
                proConfig.StartInfo.UseShellExecute = false;
                proConfig.StartInfo.RedirectStandardOutput = true;
                proConfig.EnableRaisingEvents = true;
                proConfig.OutputDataReceived += readConfigProcOutput;
                proConfig.Start();
                proConfig.BeginOutputReadLine();
                // WaitForExit blocks the calling thread, which is the UI thread when reached
                // through the command, until the configurator closes. Output lines arrive on other
                // threads in the meantime.
                proConfig.WaitForExit();
                proConfig.Close();

                // After the configurator exits, the device is queried again if no connection is
                // up.
                if (SessionHandler.Connection == false)
                {
                    SessionHandler.GetDevice();
                }
            }
            catch (Exception) { } 
        }

        private bool IsSupportedType(ManikinNameEnum manikinType)
        {
            if (supportedTypes.Contains(manikinType))
            {
                return true;
            }
            return false;
        }
        private void readConfigProcOutput(object sender, DataReceivedEventArgs e)
        {
            String outputData = "";

            if (e.Data != null)
            {
                outputData = e.Data;

                // Only the exact line "Update" triggers a firmware update, disconnecting first if
                // a connection is up.
                if (outputData == "Update")
                {
                    if (SessionHandler.Connection == true)
                    {
                        SessionHandler.Disonnect();
                    }
                    SessionHandler.updateFirmware();
                }
                else if (outputData.Contains("Conversion"))
                {
                    // Any line containing "Conversion" matches, and fields are space-separated.
                    // For "Conversion X" the value X is passed on; a line with no second field
                    // throws IndexOutOfRangeException.
                    string[] words = outputData.Split(new char[] { ' ' });
                    SessionHandler.updateConversion(words[1]);
                }
                else if (outputData.Contains("ManikinPresent"))
                {
                    // For "ManikinPresent A B C" the values A and C, at indexes 1 and 3, are
                    // passed on and B is skipped. A line with fewer than four fields throws
                    // IndexOutOfRangeException.
                    string[] words = outputData.Split(new char[] { ' ' });
                    SessionHandler.updateManikinPresent(words[1]);
                    SessionHandler.updateShowAllWaveforms(words[3]);
                }
            }
            else
            {
                // Null Data marks the end of the redirected output, which then triggers a device
                // query if no connection is up.
                if (SessionHandler.Connection == false)
                {
                    SessionHandler.GetDevice();
                }
            }
        }
        public void EndViewModel(object sender, EventArgs e)
        {
            // Called through Dispatcher.ShutdownStarted, which SessionControl wires up. It closes
            // the pipe that the reader thread reads from.
            datapipe.Close();
        }
    }
}

/*
 * Runs a bridge process that forwards text commands from a host program to a simulator manikin
 * over two named pipes. Main prints the file version, starts one background task and then polls
 * the shared done flag until that task sets it. The task serves the request pipe and waits for one
 * host, then connects as a client to the host's events pipe. Requests are read one line at a time
 * and split on '|'. The first field picks a case-insensitive command, and each handled command
 * writes exactly one reply line. CONNECT binds the static manikin parameters that VOLUME,
 * LUNGMODE, RIGHTSTEM and ONECOMP later read and write.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using PeltaBex;
using LaerdalSimulatorAPI;
using NetDataLib;

namespace LaerdalSimulatorBridge
{
    using System.ComponentModel;

    class Program
    {
        static ManikinNameEnum mtype;
        /// <summary>
        /// Shared between the pipe task, which sets it, and Main, which polls it every 100 ms.
        /// </summary>
        static bool done = false;
        /// <summary>
        /// The events-pipe client and its reader and writer are assigned only by the pipe task.
        /// SendProperty and SendBack need them, so they must not run before a host has connected.
        /// </summary>
        static NamedPipeClientStream client;
        static StreamWriter eventwriter;
        static StreamReader eventreader;

        static void Main(string[] args)
        {
            // Reads the FileVersion from the executable's file metadata.
            string vers = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            Console.WriteLine("Starting TELRAVIO Bridge v" + vers + "...");
            StartServer();
            Thread.Sleep(200);
            // Main keeps the process alive here. Once done is true, Main returns and the process
            // ends.
            while (!done)
            {
                Thread.Sleep(100);
            }
        }

        private static void Ad_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            Console.WriteLine("BRIDGE", "An unhandled exception occurred: " + ex.Message + "\n\n" + ex.StackTrace);
        }

        private static void StartServer()
        {
            Task.Factory.StartNew(() =>
            {
                // A server created with only a name accepts one host, and it is not re-created. A
                // second host can never connect while this process runs.
                var reqpipe = new NamedPipeServerStream("LaerdalAPIWrapper");
                // Blocks until the host opens the request pipe.
                reqpipe.WaitForConnection();

                var reader = new StreamReader(reqpipe);
                var writer = new StreamWriter(reqpipe);

                bool complete = false;
                client = new NamedPipeClientStream("LaerdalAPIEvents");
                // Connect without a timeout blocks until the host provides the events pipe, so no
                // command is read before both pipes are up.
                client.Connect();
                eventreader = new StreamReader(client);
                eventwriter = new StreamWriter(client);
                while (!complete)
                {
                    string resultmsg = null;
                    string logmsg = null;
                    // ReadLine returns null once the host closes the pipe. The loop then ends,
                    // so a closed request pipe ends the process.
                    string data = reader.ReadLine();
                    if (data == null)
                    {
                        break;
                    }
                    // A blank line is skipped without any reply, so the host must not wait for
                    // one.
                    if (string.IsNullOrEmpty(data))
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    // For example, "VOLUME|500" gives args ["VOLUME", "500"] and data "VOLUME". A
                    // line that starts with '|' leaves data empty, and the default case then sends
                    // no reply.
                    var args = data.Split(new char[] { '|' });
                    if (args.Length > 0)
                    {
                        data = args[0];
                    }

                    Console.WriteLine("Command received: " + data);
                    // ToUpper lets "volume" and "Volume" match the same case.
                    switch (data.ToUpper())
                    {
                        // Replies "Exiting" and returns from the task, which skips the Close calls
                        // after the loop. Main sees done and ends the process.
                        case "EXIT":
                            writer.WriteLine("Exiting");
                            writer.Flush();
                            done = true;
                            complete = true;
                            return;


                        case "CONNECT":
                            try
                            {
                                bool retval = false;
                                string ipval = "127.0.0.1";
                                string manikintype = "Unknown";
                                string manikinage = "Adult";
                                string manikinname = "No Name";
                                if (!PeltaBex.TELRAVIOConnector.Connected)
                                {
                                    // The manikin name argument is optional; null is passed when
                                    // it is absent.
                                    if (args.Length > 1)
                                    {
                                        retval = PeltaBex.TELRAVIOConnector.TryConnectManikin(args[1]);
                                    }
                                    else
                                    {
                                        retval = PeltaBex.TELRAVIOConnector.TryConnectManikin(null);
                                    }
                                    if (retval == true)
                                    {
                                        manikintype = PeltaBex.TELRAVIOConnector.ManikinType.ToString();
                                        var ip = PeltaBex.TELRAVIOConnector.ManikinDetails.ManikinAddress;
                                        if (ip != null)
                                        {
                                            ipval = ip.ToString();
                                        }
                                        if (!string.IsNullOrEmpty(PeltaBex.TELRAVIOConnector.ManikinAge))
                                        {
                                            manikinage = PeltaBex.TELRAVIOConnector.ManikinAge;
                                        }
                                        manikinname = PeltaBex.TELRAVIOConnector.ManikinName;
                                        // The parameter fields are bound only on a fresh
                                        // connection. The already-connected branch keeps the
                                        // fields bound by an earlier CONNECT.
                                        InitializeParameters(PeltaBex.TELRAVIOConnector.manikin);
                                        // Every successful CONNECT forces lung mode 3.
                                        LungMode = 3;
                                    }
                                }
                                else
                                {
                                    // Already connected, so the current details are reported as
                                    // success without reconnecting.
                                    retval = true;
                                    manikintype = PeltaBex.TELRAVIOConnector.ManikinType.ToString();
                                    var ip = PeltaBex.TELRAVIOConnector.ManikinDetails.ManikinAddress;
                                    if (ip != null)
                                    {
                                        ipval = ip.ToString();
                                    }
                                    if (!string.IsNullOrEmpty(PeltaBex.TELRAVIOConnector.ManikinAge))
                                    {
                                        manikinage = PeltaBex.TELRAVIOConnector.ManikinAge;
                                    }
                                    manikinname = PeltaBex.TELRAVIOConnector.ManikinName;
                                    LungMode = 3;
                                }
                                logmsg = $"{retval}|{ipval}|{manikintype}|{manikinage}|{manikinname}";
                                writer.WriteLine($"{retval}|{ipval}|{manikintype}|{manikinage}|{manikinname}");
                            }
                            catch (Exception err)
                            {
                                Console.WriteLine("ERROR CONNECTING: " + err.Message);
                                writer.WriteLine(false);
                            }

                            break;

                        // The join includes the command itself. For example, "TEST|a|b" appends
                        // "\tParameters: TEST, a, b".
                        case "TEST":
                            var str = "Connection established. This is a debug message.";
                            if (args.Length > 1)
                            {
                                str += "\tParameters: " + string.Join(", ", args);
                            }
                            writer.WriteLine(str);
                            break;

                        case "UPDATE":
                            // Serializes the state, name, type and address block. Replacing
                            // newlines with '|' keeps the reply on a single line even if a value
                            // contains a line break.
                            var json = JsonConvert.SerializeObject(PeltaBex.TELRAVIOConnector.ManikinDetails).Replace('\n','|');
                            writer.WriteLine(json);
                            break;

                        case "VOLUME":
                            int val = LungVolume;
                            if (args.Length > 1 && int.TryParse(args[1], out val))
                            {
                                LungVolume = val;
                            }
                            // Echoes the value that was parsed, the current volume when the
                            // argument is missing, or 0 when it is not an integer. The reply alone
                            // cannot tell "set to 0" apart from "rejected".
                            writer.WriteLine($"{val}");
                            break;

                        // Same pattern as VOLUME. The reply is the parsed value, the current mode
                        // when no argument is given, or 0 when parsing fails.
                        case "LUNGMODE":
                            int lmode = LungMode;
                            if (args.Length > 1 && int.TryParse(args[1], out lmode))
                            {
                                LungMode = lmode;
                            }
                            writer.WriteLine($"{lmode}");
                            break;

                        // Same pattern as VOLUME. The value is written to the bound integer
                        // parameter, or dropped when none is bound.
                        case "RIGHTSTEM":
                            int rstem = RightMainstem;
                            if (args.Length > 1 && int.TryParse(args[1], out rstem))
                            {
                                RightMainstem = rstem;
                            }
                            writer.WriteLine($"{rstem}");
                            break;

                        // bool.TryParse accepts only "true" or "false" in any case. "ONECOMP|1"
                        // fails to parse, leaves the setting alone and replies "False".
                        case "ONECOMP":
                            bool oc = OneCompartment;
                            if (args.Length > 1 && bool.TryParse(args[1], out oc))
                            {
                                OneCompartment = oc;
                            }
                            writer.WriteLine($"{oc}");
                            break;

                        // Any nonzero integer sets inEqOut to true, but the reply echoes the
                        // number given. For example, "INOUT|5" replies "5". This flag lives only
                        // in this process and is not tied to a manikin parameter.
                        case "INOUT":
                            int ieo = inEqOut ? 1 : 0;
                            if (args.Length > 1 && int.TryParse(args[1], out ieo))
                            {
                                inEqOut = ieo != 0;
                            }
                            writer.WriteLine($"{ieo}");
                            break;

                        default:
                            // An unmatched non-empty command gets the reply "UNKNOWN".
                            if (!string.IsNullOrEmpty(data))
                            {
                                writer.WriteLine("UNKNOWN");
                                logmsg = "UNKNOWN COMMAND";
                            }
                            break;

                    }
                    // A single flush after the switch sends whichever reply the case wrote.
                    writer.Flush();
                    if (!string.IsNullOrEmpty(logmsg))
                    {
                        Console.WriteLine(logmsg);
                        logmsg = null;
                    }
                    if (!string.IsNullOrWhiteSpace(resultmsg))
                    {
                        SendBack(resultmsg);
                    }
                }
                // Reached only when the host closes the request pipe. EXIT returns before this
                // point.
                writer.Close();
                reader.Close();
                reqpipe.Close();
                done = true;
            });
        }
        
        #region Static Properties
        /// <summary>
        /// All three static properties return 0 until InitializeParameters binds their fields.
        /// Until then, assignments are silently dropped.
        /// </summary>
        public static int RightMainstem
        {
            get { return intubationMistake != null ? intubationMistake.Value : 0; }
            set { if (intubationMistake != null) { intubationMistake.Value = value; } }
        }
        public static int LungVolume
        {
            get { return externalVentLungVol != null ? externalVentLungVol.Value : 0; }
            set { if (externalVentLungVol != null) { externalVentLungVol.Value = value; } }
        }
        public static int LungMode
        {
            get { return lungMode != null ? lungMode.Value : 0; }
            set { if (lungMode != null) { lungMode.Value = value; } }
        }
        #endregion

        #region Interface variables

        /// <summary>
        /// Only a change from false to true triggers the event and notifies listeners. Setting
        /// false does nothing.
        /// </summary>
        public bool Paused
        {
            get { return pauseEvent.Value; }
            set { if (!pauseEvent.Value && value) { pauseEvent.Trigger(); OnPropertyChanged(new PropertyChangedEventArgs("Paused")); } }
        }

        /// <summary>
        /// Same one-way trigger as Paused, driven by the start event.
        /// </summary>
        public bool Simulating
        {
            get { return startEvent.Value; }
            set { if (!startEvent.Value && value) { startEvent.Trigger(); OnPropertyChanged(new PropertyChangedEventArgs("Simulating")); } }
        }

        public int AirwayLungResistanceLeftPercent
        {
            get { return airwayLungResistanceLeftPercent.Value; }
            // Listeners and the events pipe receive the name "AirwayLeftLungResistance", not this
            // property's name.
            set { airwayLungResistanceLeftPercent.Value = value; OnPropertyChanged(new PropertyChangedEventArgs("AirwayLeftLungResistance")); }
        }

        public int AirwayLungResistanceRightPercent
        {
            get { return airwayLungResistanceRightPercent.Value; }
            // Listeners and the events pipe receive the name "AirwayRightLungResistance".
            set { airwayLungResistanceRightPercent.Value = value; OnPropertyChanged(new PropertyChangedEventArgs("AirwayRightLungResistance")); }
        }

        public int LungCompliancePercent
        {
            get { return lungCompliancePercent.Value; }
            set { lungCompliancePercent.Value = value; OnPropertyChanged(new PropertyChangedEventArgs("LungCompliancePercent")); }
        }

        public int BreathsPerMinute
        {
            get { return breathsPerMinute.Value; }
            set { breathsPerMinute.Value = value; OnPropertyChanged(new PropertyChangedEventArgs("BreathsPerMinute")); }
        }

        public double AirwayObstructionUpperPercent
        {
            // Scales the parameter by 100; for example, 0.25 is reported as 25.
            get { return airwayObstructionUpper.Value * 100; }
        }

        public bool PneumothoraxLeft
        {
            // Convert.ToBoolean on a double returns true for any nonzero value.
            get { return Convert.ToBoolean(pneumothoraxLeft.Value); }
        }

        public bool PneumothoraxRight
        {
            get { return Convert.ToBoolean(pneumothoraxRight.Value); }
        }

        public byte BreathingDirection
        {
            get { return (byte)breathingDirection.Value; }
            set { breathingDirection.Value = value; }
        }

        public static bool OneCompartment
        {
            // Reads false while unbound. Any nonzero value of the bound parameter reads true.
            get { return oneCompartment != null && Convert.ToBoolean(oneCompartment.Value); }
            set { if (oneCompartment != null) { oneCompartment.Value = value; } }
        }
        #endregion
        #region Interface parameters
        /// <summary>
        /// The static parameter fields are assigned by InitializeParameters after a successful
        /// CONNECT.
        /// </summary>
        static IParameterModelInteger intubationMistake;
        static IParameterAppValue<int> externalVentLungVol;
        static IParameterAppValue<int> lungMode;
        IParameterAppEventBool pauseEvent;
        IParameterAppEventBool startEvent;
        IParameterAppValue<int> airwayLungResistanceLeftPercent;
        IParameterAppValue<int> airwayLungResistanceRightPercent;
        IParameterAppValue<int> lungCompliancePercent;
        IParameterAppValue<int> breathsPerMinute;
        IParameterModelDouble airwayObstructionUpper;
        IParameterModelDouble pneumothoraxLeft;
        IParameterModelDouble pneumothoraxRight;
        IParameterModelEnum breathingDirection;
        static IParameterAppValue<bool> oneCompartment;
        #endregion


        public static event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The events pipe is written only when at least one handler is subscribed. With no
        /// subscriber, nothing is sent to the host.
        /// </summary>
        private static void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(null, e);
                SendProperty(e);
            }
        }

        /// <summary>
        /// Writes "PROPERTY|name" with no line terminator, then blocks until the host answers with
        /// a line, which is discarded. Each notification is therefore a full round trip.
        /// </summary>
        public static void SendProperty(PropertyChangedEventArgs e)
        {
            if (client.CanWrite)
            {
                eventwriter.Write("PROPERTY|" + e.PropertyName);
                eventwriter.Flush();
                var temp = eventreader.ReadLine();
            }
        }

        /// <summary>
        /// Same round trip as SendProperty; a null message is sent as an empty string.
        /// </summary>
        public static void SendBack(string message)
        {
            if (client.CanWrite) {
                eventwriter.Write(message ?? "");
                eventwriter.Flush();
                var temp = eventreader.ReadLine();
            }
        }

        /// <summary>
        /// Because the default is true, INOUT replies 1 before anything has set it.
        /// </summary>
        static bool inEqOut = true;
        bool wasPassive = false;

        #region Initialize

        IManikin manikin;
        System.Threading.Timer updateTimer;

        /// <summary>
        /// Takes the parameters the commands set from the manikin just connected.
        /// </summary>
        static void InitializeParameters(IManikin manikin)
        {
            // Each parameter is looked up on the manikin by a fixed name string.
            externalVentLungVol = manikin.GetParameterAppValue<int>("External vent volume left and right lungs");
            intubationMistake = manikin.GetParameterModelInteger("intubationMistakeDetectedByManikin");
            lungMode = manikin.GetParameterAppValue<int>("External lung mode");
            oneCompartment = manikin.GetParameterAppValue<bool>("one_compartment");
        }
        #endregion
    }
}

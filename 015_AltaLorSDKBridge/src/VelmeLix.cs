/*
 * Wraps a line-based text protocol to an external bridge process over two local named pipes. The
 * constructor connects as a client to a request pipe, where every public call writes one line and
 * then blocks to read exactly one reply line, so replies are matched to requests only by their
 * order. It then starts a background task that hosts a second pipe as server and takes pushed
 * PROPERTY and MANIKINIP lines, updating LastProp and ManikinIPAddress. Connect and Updates fill
 * in the manikin's address, type, name and state, the lung settings are cached after their first
 * reply, and Exit stops the listener and closes the request pipe.
 */
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel;
using System.IO.Pipes;
using System;

namespace AltaLor.SDK.Bridge
{
    public class VelmeLix
    {
        /// <summary>
        /// Sent as the Connect argument when the caller passes null.
        /// </summary>
        private static string localIP = "127.0.0.1";
        /// <summary>
        /// Request pipe; the parameterless Connect() in the constructor waits with no timeout until
        /// the bridge has created a server pipe with this name.
        /// </summary>
        private NamedPipeClientStream client = new NamedPipeClientStream("LaerdalAPIWrapper");
        /// <summary>
        /// Request-pipe reader and writer. The listener task declares its own locals with the same
        /// names for the event pipe.
        /// </summary>
        private StreamReader reader;
        private StreamWriter writer;
        /// <summary>
        /// Polled by the listener loop between lines; set only by Exit.
        /// </summary>
        private bool exitCommand;

        public ManikinInfoBlock ManikinInfo { get; set; } = new ManikinInfoBlock();
        public IPAddress ManikinIPAddress { get; private set; }
        public string ManikinType { get; set; }
        /// <summary>
        /// Payload of the most recent PROPERTY event, or "NONE" until one arrives; written by the
        /// listener task.
        /// </summary>
        public string LastProp = "NONE";
        public string ManikinName { get; private set; } = ""; 
       
        private Task serverThread;
        /// <summary>
        /// Caches of the last value the bridge echoed for each lung setting; null means not yet
        /// queried, so the matching property getter asks the bridge.
        /// </summary>
        private int? inEqualsOut;
        private int? rightStem;
        private int? lungVolume;
        private int? lungMode;
        private bool? oneComp;

        /// <summary>
        /// Holds a ManikinStateEnum value as a byte; Updates overwrites it with whatever byte the
        /// JSON carries, without checking it against the enum.
        /// </summary>
        private byte _manikinstate = (byte)ManikinStateEnum.UNCONNECTED;
        public enum ManikinStateEnum : byte
        {
            UNCONNECTED = 0,
            CONNECTING = 1,
            CONNECTED = 2,
            PAUSED = 3,
            DISCONNECTING = 4,
            WAITING = 5
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ManikinInfoBlock
        {
            public byte ManikinState { get; set; }
            public string ManikinName { get; set; } = "";
            public string ManikinType { get; set; } = "";
            public string ManikinAddress { get; set; } = "";
        }

        private string _manikinAge = "Adult"; //This isn't something that is going to change so we default it to "Adult"
        /// <summary>
        /// The listener is started only after the request pipe connects; if Connect throws, the
        /// error is only logged, reader and writer stay null and no listener starts.
        /// </summary>
        public VelmeLix()
        {
            try
            {
                client.Connect();
                reader = new StreamReader(client);
                writer = new StreamWriter(client);

                StartServer();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in MAIN " + ex.Message);
            }
        }

        public void StartServer()
        {
            // The bridge pushes messages over a second pipe in which this side is the server. The
            // bridge must connect to "LaerdalAPIEvents" before any message is read.
            serverThread = Task.Factory.StartNew(() => {
                // WaitForConnection blocks only this task, not the constructor that started it.
                NamedPipeServerStream server = new NamedPipeServerStream("LaerdalAPIEvents");                
                server.WaitForConnection();
                StreamReader reader = new StreamReader(server);
                StreamWriter writer = new StreamWriter(server);
                try
                {
                    // ReadLine blocks, so exitCommand is noticed only after the next line arrives
                    // or the pipe ends.
                    while (!exitCommand)
                    {
                        string command = reader.ReadLine();

                        // Null means the bridge closed its end; the loop then sleeps 10 ms and
                        // retries until exitCommand is set.
                        if (string.IsNullOrEmpty(command))
                        {
                            System.Threading.Thread.Sleep(10);
                            continue;
                        }

                        string[] parts = command.Split('|');
                        if (parts.Length != 0) command = parts[0];

                        Console.WriteLine("Command received: " + command);
                        switch (command.ToUpper())
                        {
                            case "PROPERTY":
                                // A PROPERTY line without payload gets no RECEIVED reply, and
                                // neither do unknown names.
                                if (parts.Length < 2) break;
                                writer.WriteLine("RECEIVED");
                                LastProp = parts[1];
                                break;
                            case "MANIKINIP":
                                if (parts.Length > 1)
                                {
                                    // IPAddress.Parse throws on a malformed address, which ends
                                    // the loop through the empty catch below.
                                    ManikinIPAddress = IPAddress.Parse(parts[1]);
                                    writer.WriteLine("RECEIVED");
                                }
                                break;

                            default:
                                break;
                        }
                        // Flushing after every message sends RECEIVED at once instead of leaving
                        // it in the StreamWriter buffer.
                        writer.Flush();
                    }

                    reader.Close();
                    writer.Close();
                    server.Close();
                }
                catch
                {

                }
            });
        }
        /// <summary>
        /// Round-trip check: sends TEST|more and returns the bridge's reply line, or an empty
        /// string if writing or reading throws.
        /// </summary>
        public string Test(string more)
        {
            string returnValue = string.Empty;
            try
            {
                if (writer != null)
                {
                    writer.WriteLine("TEST|" + more);
                    writer.Flush();
                }

                returnValue = reader.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TEST " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Asks the bridge to end the session and returns its reply; both pipes stay open and the
        /// listener keeps running, which Exit handles.
        /// </summary>
        public string Disconnect()
        {
            string returnValue = string.Empty;
            try
            {
                writer.WriteLine("Exit");
                writer.Flush();

                returnValue = reader.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TEST " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Skips the handshake and returns true when an address other than loopback is already
        /// known, e.g. from a MANIKINIP event; Connected is left unchanged in that case.
        /// </summary>
        public bool Connect(string name)
        {
            if (ManikinIPAddress != null && ManikinIPAddress.ToString() != "127.0.0.1")
            {
                return true;
            }

            try
            {
                // Write errors are ignored, and the code still goes on to read a reply.
                writer.WriteLine($"Connect|{(name ?? VelmeLix.localIP) }");
                writer.Flush();
            }
            catch (Exception) 
            { 
            }

            // Defaults for any reply field that is missing or not reached; these locals hide the
            // properties of the same names, hence the this. prefix below.
            bool returnValue = false;
            string Ip = "127.0.0.1";
            string ManikinType = "Unknown";
            string Age = "Adult";
            string ManikinName = "No Name";
            try
            {
                string[] parts = reader.ReadLine().Split('|');
                if (parts.Length != 0) returnValue = bool.Parse(parts[0]);
                if (parts.Length > 1) Ip = (parts[1]);
                if (parts.Length > 2) ManikinType = parts[2]; 
                if (parts.Length > 3) Age = parts[3];
                if(parts.Length > 4) ManikinName = parts[4]; 
            }
            catch (Exception ex)
            {
                Console.WriteLine("CONNECTION CONNECTION CONNECTION Exception " + ex.Message);
                this.Error?.Invoke(this, new ErrorEventArgs(ex));
            }

            IPAddress tempIp;
            // An address that does not parse is treated as a host name and resolved through DNS,
            // taking the first address returned.
            if (IPAddress.TryParse(Ip, out tempIp))
                ManikinIPAddress = tempIp;
            else if(!string.IsNullOrEmpty(Ip))
            {
                var ips = Dns.GetHostAddresses(Ip);
                if(ips != null && ips.Length > 0)
                    ManikinIPAddress = ips[0];
            }

            this.ManikinType = ManikinType;
            ManikinAge = Age;
            // An empty name from the bridge still becomes "No Name".
            this.ManikinName = string.IsNullOrEmpty(ManikinName) ? "No Name" : ManikinName; 
            _connected = returnValue;

            return returnValue;
        }

        /// <summary>
        /// Requests a status snapshot and copies it into ManikinInfo and the separate properties.
        /// Returns the text after the '|' replacement, or null if no line could be read. Exceptions
        /// are swallowed, so fields set before a failure keep their new values.
        /// </summary>
        public string Updates()
        {
            writer.WriteLine("UPDATE");
            writer.Flush();

            string jsonFrom = null;
            try
            {
                // Every '|' becomes a line break before parsing, including any inside string
                // values.
                jsonFrom = reader.ReadLine().Replace('|', '\n');
                ManikinInfo = JsonConvert.DeserializeObject<ManikinInfoBlock>(jsonFrom);

                ManikinType = ManikinInfo.ManikinType; 
                ManikinName = ManikinInfo.ManikinName;
                // Goes through the setter, so ManikinStateChange fires on every update, even when
                // the byte is unchanged.
                ManikinState = ManikinInfo.ManikinState;
                ManikinIPAddress = (string.IsNullOrEmpty(ManikinInfo.ManikinAddress)) ? IPAddress.Parse("127.0.0.1") : IPAddress.Parse(ManikinInfo.ManikinAddress);
                // With no address but a name, the name is resolved as a host name; FirstOrDefault
                // leaves null when the address list is empty.
                if(string.IsNullOrEmpty(ManikinInfo.ManikinAddress) && !string.IsNullOrEmpty(ManikinName))
                {
                    try
                    {
                        var entryKnown = Dns.GetHostByName(ManikinName);
                        if(entryKnown != null && entryKnown.AddressList != null)
                            ManikinIPAddress = entryKnown.AddressList.FirstOrDefault();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch
            {
            }

            return jsonFrom;
        }

        /// <summary>
        /// The getter asks the bridge only while nothing is cached. The setter sends the value and
        /// caches what the bridge echoes, not the requested value; e.g. LungVolume = 500 writes
        /// VOLUME|500, and a reply of 500 caches 500.
        /// </summary>
        public int LungVolume { get => (lungVolume.HasValue? lungVolume.Value :  SetVolume(null)); set => SetVolume(value); }
        /// <summary>
        /// A reply that is not an integer is logged, and 0 is returned with the cache untouched;
        /// SetLungMode works the same way.
        /// </summary>
        public int SetVolume(int? volume)
        {
            int returnValue = 0;
            try
            {
                if (volume.HasValue)
                {
                    writer.WriteLine($"VOLUME|{volume}");
                }
                else
                {
                    writer.WriteLine("VOLUME");
                }

                writer.Flush();
                string value = reader.ReadLine();

                lungVolume = int.Parse(value);
                returnValue = lungVolume.Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SETVOLUME " + ex.Message);
            }

            return returnValue;
        }
        public int LungMode { get => (lungMode.HasValue ? lungMode.Value : SetLungMode(null)); set => SetLungMode(value); }
        public int SetLungMode(int? mode)
        {
            int returnValue = 0;
            try
            {
                if (mode.HasValue)
                {
                    writer.WriteLine($"LUNGMODE|{mode}");
                }
                else
                {
                    writer.WriteLine("LUNGMODE");
                }

                writer.Flush();
                string value = reader.ReadLine();

                lungMode = int.Parse(value);
                returnValue = lungMode.Value;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in LUNGVOLUME " + ex.Message);
            }

            return returnValue;
        }
        public int RightMainstem { get => (rightStem.HasValue ? rightStem.Value : SetRightMainstem(null)); set => SetRightMainstem(value); }
        /// <summary>
        /// Unlike SetVolume, this setter and the two below do not catch: a null or non-numeric
        /// reply throws from Parse to the caller, and the cache keeps its old value.
        /// </summary>
        public int SetRightMainstem(int? intubated)
        {
            if (intubated.HasValue)
            {
                writer.WriteLine($"RIGHTSTEM|{intubated}");
            }
            else
            {
                writer.WriteLine("RIGHTSTEM");
            }

            writer.Flush();
            string value = reader.ReadLine();

            rightStem = int.Parse(value);
            return  rightStem.Value;
        }

        public bool OneCompartment { get => (oneComp.HasValue? oneComp.Value : SetOneCompartment(null)); set => SetOneCompartment(value); }
        public bool SetOneCompartment(bool? setOneComp)
        {
            if (setOneComp.HasValue)
            {
                // A bool interpolates as True or False, e.g. ONECOMP|True, and bool.Parse reads
                // the reply in the same form.
                writer.WriteLine($"ONECOMP|{setOneComp}");
            }
            else
            {
                writer.WriteLine("ONECOMP");
            }

            writer.Flush();
            string value = reader.ReadLine();

            oneComp = bool.Parse(value);
            return oneComp.Value;
        }
        public int InEqualsOut { get => (inEqualsOut.HasValue ? inEqualsOut.Value : SetInEqualsOut(null)); set => SetInEqualsOut(value); }
        public int SetInEqualsOut(int? setIEO)
        {
            if (setIEO.HasValue)
            {
                writer.WriteLine($"INOUT|{setIEO}");
            }
            else
            {
                writer.WriteLine("INOUT");
            }

            writer.Flush();
            string value = reader.ReadLine();

            inEqualsOut = int.Parse(value);
            return inEqualsOut.Value;
        }

        /// <summary>
        /// Waits at most 500 ms for the listener; if it is blocked in ReadLine, the wait just times
        /// out and the request pipe is closed anyway.
        /// </summary>
        public void Exit()
        {
            try
            {
                exitCommand = true;
                if (serverThread != null && !serverThread.IsCompleted)
                {
                    serverThread.Wait(500);
                }
                writer.Close();
                reader.Close();
                client.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in EXIT " + ex.Message);
            }
        }

        #region CHANGE_EVENTS
        public event EventHandler ManikinTypeChange;
        private void OnManikinTypeChange(EventArgs e)
        {
            ManikinTypeChange?.Invoke(null, e);
        }


        public event EventHandler ManikinListChange;
        private void OnManikinListChange(EventArgs e)
        {
            ManikinListChange?.Invoke(null, e);
        }

        public event EventHandler ConnectedManikinNameChange;
        private void OnConnectedManikinNameChange(EventArgs e)
        {
            ConnectedManikinNameChange?.Invoke(null, e);
        }

        public event EventHandler ManikinStateChange;
        private void OnManikinStateChange(EventArgs e)
        {
            ManikinStateChange?.Invoke(null, e);
        }

        public event EventHandler CompartmentChange;
        private void OnCompartmentChanged(EventArgs e)
        {
            CompartmentChange?.Invoke(null, e);
        }
        #endregion

        public string ManikinAge { get { return "Adult"; } set => _manikinAge = value; }

        private bool _connected = false;
        /// <summary>
        /// Set only by a completed Connect handshake; neither Disconnect nor Exit clears it.
        /// </summary>
        public bool Connected { get { return _connected; } }
        /// <summary>
        /// Internal setter; each assignment raises ManikinStateChange with a null sender.
        /// </summary>
        public byte ManikinState { get => this._manikinstate; internal set { this._manikinstate = value; OnManikinStateChange(EventArgs.Empty); } }
        public bool GetParameterAppEventBool(string param)
        {
            return false;
        }
        public bool GetParameterAppEvent(string param)
        {
            return false;
        }
        public int GetParameterAppValueInt(string param)
        {
            return 0;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only by Connect, when reading or parsing the handshake reply fails.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}

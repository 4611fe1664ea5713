using LaerdalSimulatorAPI;
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Linq;
using NetDataLib;
using Newtonsoft.Json;

namespace PeltaBex
{
    public static class TELRAVIOConnector
    {
        public static IManikin manikin;
        private const string IpAddressFile = "staticip.txt";
        /// <summary>
        /// This guards connect and reconnect. TryConnectManikin waits at most one second and then
        /// returns false if the mutex was not acquired.
        /// </summary>
        private static Mutex mutex = new Mutex();

        // Event fires on type change
        public static event EventHandler ManikinTypeChange;

        // Function to trigger event to send type change message
        static void OnManikinTypeChange(EventArgs e)
        {
            ManikinTypeChange?.Invoke(null, e);
        }

        // Event fires on list change
        public static event EventHandler ManikinListChange;

        // Function to trigger event to send list change message
        static void OnManikinListChange(EventArgs e)
        {
            ManikinListChange?.Invoke(null, e);
        }

        // Event fires on name change
        public static event EventHandler ConnectedManikinNameChange;

        // Function to trigger event to send name change message
        static void OnConnectedManikinNameChange(EventArgs e)
        {
            ConnectedManikinNameChange?.Invoke(null, e);
        }

        // Event fires on state change
        public static event EventHandler ManikinStateChange;

        // Function to trigger event to send state change message
        static void OnManikinStateChange(EventArgs e)
        {
            ManikinStateChange?.Invoke(null, e);
        }

        // Current state of the connector
        // - UNCONNECTED    = 0
        // - CONNECTING     = 1
        // - CONNECTED      = 2
        // - PAUSED         = 3
        // - DISCONNECTING  = 4
        // - WAITING        = 5
        public enum ManikinStateEnum : byte
        {
            UNCONNECTED = 0,
            CONNECTING,
            CONNECTED,
            PAUSED,
            DISCONNECTING,
            WAITING
        }

        /// <summary>
        /// Holds a ManikinStateEnum value stored as a byte, so subscribers receive the raw number.
        /// </summary>
        private static byte _manikinstate = (byte)ManikinStateEnum.UNCONNECTED;

        // Current state of the connector (see above)
        public static byte ManikinState
        {
            // Get the state
            get
            {
                return _manikinstate;
            }
            // Set the state and fire off the state change event
            internal set
            {
                _manikinstate = value;
                OnManikinStateChange(EventArgs.Empty);
            }
        }

        // Whether we're connected or not
        private static bool _connected = false;
        public static bool Connected
        {
            get
            {
                return _connected;
            }
        }

        // Name of the currently connected manikin; updated upon successful connection
        private static string _manikinName = "";
        /// <summary>
        /// Auto-property; the _manikinName field above is not used by it.
        /// </summary>
        public static string ManikinName
        {
            get;
            private set;
        }

        // The manikin type as per the TELRAVIO API  (see manikintype)
        private static ManikinNameEnum _manikinType = ManikinNameEnum.Unknown;
        public static ManikinNameEnum ManikinType
        {
            get
            {
                return _manikinType;
            }
            internal set
            {
                // When we set the type, update the age to match
                NetDataLib.Log.Info($"Manikin Set - {value}");
                _manikinType = value;
                // Unknown is matched again in the else branch below, which overwrites this value.
                if (_manikinType == ManikinNameEnum.Unknown)
                {
                    ManikinAge = "Unknown";
                }

                if (ManikinType == ManikinNameEnum.HAL
                    || ManikinType == ManikinNameEnum.Karen
                    || ManikinType == ManikinNameEnum.Jerry
                    || ManikinType == ManikinNameEnum.Adult
                    || ManikinType == ManikinNameEnum.Alpha)
                {
                    ManikinAge = "Adult";
                }
                else if (ManikinType == ManikinNameEnum.PediatricExcel)
                {
                    ManikinAge = "Pediatric";
                }
                else if (ManikinType == ManikinNameEnum.StudyBaby
                    || ManikinType == ManikinNameEnum.SAM
                    || ManikinType == ManikinNameEnum.Baby
                    || ManikinType == ManikinNameEnum.Excel)
                {
                    ManikinAge = "Baby";
                }
                else
                {
                    ManikinAge = "Uknown";
                }
                NetDataLib.Log.Info("Manikin Age - " + ManikinAge);
                // fire off change event now that we have the type
                OnManikinTypeChange(EventArgs.Empty);
            }
        }

        private static string _manikinAge = "Adult";
        public static string ManikinAge
        {
            get
            {
                // Always returns "Adult" whatever was assigned, so the age chosen in the
                // ManikinType setter never reaches callers.
                return "Adult";
            }
            set
            {
                _manikinAge = value;
            }
        }

        // Requests connection to a manikin by name
        // manikinName  - Name of the manikin to connect to
        public static bool TryConnectManikin(string manikinName)
        {
            IPAddress ip;
            // Returns false if the mutex is not acquired within one second. Each early return
            // below releases the mutex.
            if (!mutex.WaitOne(1000))
            {
                return false;
            }
            if (Connected)
            {
                mutex.ReleaseMutex();
                return true;
            }
            // Check state; now trying to connect
            ManikinState = (byte)ManikinStateEnum.CONNECTING;
            // Assemble the manikin for the first time
            manikin = Tools.CreateManikin(null, null);
            manikin.SetParameterListName("zendador");
            manikin.Initialize();

            var ipaddr = "";
            bool discovered = false;
            ManikinInfo serverinfo = null;
            if (File.Exists(IpAddressFile))
            {
                Console.WriteLine("IP address file found.");
                try
                {
                    if (new FileInfo(IpAddressFile).Length != 0)
                    {
                        using (StreamReader sr = new StreamReader(IpAddressFile))
                        {
                            ipaddr = sr.ReadLine();
                            if (ipaddr.Split(new char[] { '.' }).Length != 4 || !IPAddress.TryParse(ipaddr, out ip))
                            {
                                Console.WriteLine("Invalid static IP file. Aborting");
                                ipaddr = "";
                            }
                            else
                            {
                                discovered = true;
                                Console.WriteLine(ipaddr + " is a valid IP.");
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("staticIP.txt file is empty!");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error reading staticIP.txt: " + e.Message);
                }
            }
            if (!discovered)
            {
                int attempts = 0;
                IEnumerable<ManikinInfo> servers = null;
                // Discovery runs at most four times, about 2 s each. The loop stops at the first
                // non-null list, even an empty one.
                do
                {
                    manikin.StartDiscovery();
                    Thread.Sleep(2000);

                    servers = manikin.GetDiscoveryList();
                    if (servers != null)
                        break;
                } while (attempts++ < 3);

                //  Check if there's actually a server
                if (servers == null)
                {
                    Console.WriteLine("No manikin server discovered. Aborting");
                    mutex.ReleaseMutex();
                    return false;
                }

                //  Find the manikin matching our name and save the IP
                var discovery = new System.Text.StringBuilder("Discovery List: ");
                int i = 1;
                foreach (ManikinInfo info in servers)
                {
                    discovery.Append("\t" + i.ToString() + ") **" + info.ComputerName + "**");
                    i++;
                }
                Console.WriteLine(discovery.ToString());
                // An exact case-insensitive name match is preferred. After that, either name
                // containing the other is accepted, for example "Sim" matches "SimMan1".
                serverinfo = servers.FirstOrDefault(server => server.ComputerName.ToLower().Equals(manikinName.ToLower()));
                if (serverinfo == null) {
                    serverinfo = servers.FirstOrDefault(server => server.ComputerName.ToLower().Contains(manikinName.ToLower()) || manikinName.ToLower().Contains(server.ComputerName.ToLower()));
                }
                if (serverinfo != null)
                {
                    // Uses the first address of the matched server.
                    ipaddr = serverinfo.AddressList.First().Item1.ToString();
                }
                if (!IPAddress.TryParse(ipaddr, out ip))
                {
                    Console.WriteLine("An error occurred while trying to load the manikin address.");
                }
            }

            // Fall back to trainers config in case nothing was found
            if (serverinfo == null && !discovered)
            {
                foreach (AliveData d in ClientFacade.sGet().GetServerAliveDataNoOlderThan(5000))
                {
                    StringBuilder sb = new StringBuilder("LegacyConnection\n");
                    sb.Append("Sender: " + d.mSender + "\n");
                    sb.Append("IP: " + d.mIP);
                    if (d.mIP.Split(new char[] { '.' }).Length == 4 && manikinName == d.mSender)
                    {
                        ipaddr = d.mIP;
                    }
                }
            }

            // Assign our manikin the name we expect
            ManikinName = manikinName;

            // Finally; connecting to the manikin
            Console.WriteLine("Try to connect to manikin server: " + ManikinName + " with IP: " + ipaddr);
            // ipaddr may still be empty here. The outcome then depends on Connect. LostConnection
            // is registered as the drop callback.
            if (!manikin.Connect(ipaddr, LostConnection))
            {
                Console.WriteLine("Couldn't connect to server. Aborting");
                mutex.ReleaseMutex();
                return false;
            }

            // Connection successful
            Console.WriteLine("Successfully connected to server.");
            // Marked connected before the type is read. If the type read fails, _connected stays
            // true even though false is returned.
            _connected = true;
            ManikinState = (byte)ManikinStateEnum.CONNECTED;

            // Find out manikin type
            try
            {
                ManikinType = manikin.GetManikinType();
                Console.WriteLine("Detected manikin type as " + ManikinType.ToString());
            }
            catch (Exception e)
            {
                // Disconnect if we can't determine manikin type
                manikin.StopDiscovery();
                ManikinType = ManikinNameEnum.Unknown;
                mutex.ReleaseMutex();
                return false;
            }

            Console.WriteLine("Manikin Name = " + ManikinName);

            ManikinDetails.ManikinName = ManikinName;
            ManikinDetails.ManikinType = ManikinType.ToString();
            ManikinDetails.ManikinAddress = manikin.GetServerAddress()?.ToString();
            ManikinDetails.ManikinState = ManikinState;

            Console.WriteLine("Manikin Name = " + ManikinName);

            mutex.ReleaseMutex();
            return true;
        }

        // Connection lost; let's try to reconnect then?
        // Parameters:
        //     shutdown: True when connection is lost because server shut down
        private static void LostConnection(bool shutdown)
        {
            // The mutex is acquired here and then again inside TryConnectManikin. A Mutex is
            // reentrant for its owner, so the same thread does not deadlock.
            mutex.WaitOne();
            _connected = false;

            if (shutdown)
            {
                Console.WriteLine("Lost connection to mannikin" + ManikinName + " because the server shut down. Close TELRAVIO connector");
            }
            else
            {
                // Reconnects using the last requested name through the full file, discovery and
                // legacy sequence.
                if (TryConnectManikin(ManikinName))
                {
                    Console.WriteLine("Successfully reconnected to manikin server");
                    _connected = true;
                }
                else
                {
                    Console.WriteLine("Reconnect wasn't successful");
                }
            }
            mutex.ReleaseMutex();
        }

        // Stupid event to request a close from the parent (which we don't have)
        public static event Action RequestClose;

        private static void Close()
        {
            manikin.Disconnect();
            RequestClose?.Invoke();
        }

        // Disconnect
        public static void Disconnect()
        {
            // The state passes through DISCONNECTING, so subscribers see two state-change events
            // per disconnect.
            ManikinState = (byte)ManikinStateEnum.DISCONNECTING;
            Console.WriteLine("Disconnecting from manikin server " + ManikinName);
            manikin.Disconnect();
            _connected = false;
            ManikinState = (byte)ManikinStateEnum.UNCONNECTED;
        }

        #region Sending Value Functions

        /// <summary>
        /// This block is what UPDATE serializes. It is filled only after a successful connect and
        /// type detection.
        /// </summary>
        public static ManikinInfoBlock ManikinDetails = new ManikinInfoBlock();
        /// <summary>
        /// OptOut serializes every public member, including the ManikinState byte.
        /// </summary>
        [JsonObject(MemberSerialization.OptOut)]
        public class ManikinInfoBlock
        {
            public byte ManikinState { get; set; }
            public string ManikinName { get; set; } = "";
            public string ManikinType { get; set; } = "";
            public string ManikinAddress { get; set; } = "";
        }

        //========================================================================================
        //**************************************** LUNG VOLUME ***************************************************

        public static void SendVolume(int volume)
        {
        }

        #endregion
    }
}

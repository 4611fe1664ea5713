using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.FunctionClasses
{
    /// <summary>
    ///    This class holds parameters to use when communicating directly with the vitalsimX.
    /// </summary>
    public class TruMonitorConnectionSettings : INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        ///    IP Address on which desired labtool instance is reachable.
        /// </summary>
        private IPAddress _pmIpAddress;

        /// <summary>
        ///    Port number on which to communicate with labtool instance.
        /// </summary>
        private int _pmPortNumber;

        /// <summary>
        ///    Value indicating whether true labtool discovery is to be used.
        /// </summary>
        private bool _useDefaultDiscovery;

        #endregion Private members

        #region Events

        /// <summary>
        ///    Event raised to indicate object has been updated.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This event is static and shared by all instances, and it carries the settings to
        /// connected clients.
        /// </summary>
        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
        #endregion Events
        
        #region Public properties

        /// <summary>
        ///    IP Address on which desired labtool instance is reachable.
        /// </summary>
        public IPAddress PmIpAddress { get => _pmIpAddress; }

        /// <summary>
        ///    Port number on which to communicate with labtool instance.
        /// </summary>
        public int PmPortNumber { get => _pmPortNumber; }

        /// <summary>
        ///    Value indicating whether true labtool discovery is to be used.
        /// </summary>
        public bool UseDefaultDiscovery { get => _useDefaultDiscovery; }

        #endregion Public properties
        #region Public methods

        public TruMonitorConnectionSettings()
        {
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        ///    Raise event to indicate the value of the specified property has changed.
        /// </summary>
        /// <param name="propertyName">Property whose value has been updated.</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///    Generate integer value from string and perform basic checks to ensure it 
        ///    qualifies as a valid port number.
        /// </summary>
        /// <param name="pmPortNumberIn">String to convert into a valid port number.</param>
        /// <returns>Validated port number.</returns>
        /// <exception cref="ArgumentNullException">If no string was provided.</exception>
        /// <exception cref="FormatException">If provided string is not a valid port number.</exception>
        private static int _StrToPortNumber(string pmPortNumberIn)
        {
            try
            {
                int port = int.Parse(pmPortNumberIn);

                // Keeps the port within 1–65535, and zero is rejected. Any parse failure is
                // rethrown below as a FormatException with the offending text.
                if ((port <= 0) || (port > 65535)) throw new FormatException();

                return port;
            }
            catch (ArgumentNullException)
            {
                // int.Parse throws ArgumentNullException on a null string; it is rethrown with a
                // clearer message.
                throw new ArgumentNullException("Port number was not provided");
            }
            catch (Exception)
            {
                throw new FormatException("Port Number " + pmPortNumberIn +
                                          " is not a valid port number");
            }
        }

        /// <summary>
        ///    Generate IP address from string and perform basic checks to ensure it 
        ///    qualifies as a valid IP address.
        /// </summary>
        /// <param name="pmIpAddrIn">String to convert into a valid IP address.</param>
        /// <returns>Validated IP address.</returns>
        /// <exception cref="ArgumentNullException">If no string was provided.</exception>
        /// <exception cref="FormatException">If provided string is not a valid IP address.</exception>
        public static IPAddress _StrToIp(string pmIpAddrIn)
        {
            try
            {
                IPAddress ipAddress = IPAddress.Parse(pmIpAddrIn);

                return ipAddress;
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException("IP address was not provided");
            }
            catch (Exception)
            {
                throw new FormatException("Ip Address " + pmIpAddrIn +
                                          " is not a valid address");
            }
        }
        /// <summary>
        /// Switches to discovery or to an explicit address and port. Invalid input resets to
        /// discovery and rethrows, so the object is never left half-configured. Clients are only
        /// notified on success.
        /// </summary>
        public async Task UpdateSettings(bool useDefaultDiscoveryIn,
                                         string pmPortNumberIn = null,
                                         string pmIpAddrIn = null)
        {
            try
            {
                _useDefaultDiscovery = useDefaultDiscoveryIn;
                if (_useDefaultDiscovery) _UseDiscovery();
                else
                {
                    // The port is parsed before the address, so a bad port leaves the address
                    // untouched until discovery is applied in the catch.
                    _pmPortNumber = _StrToPortNumber(pmPortNumberIn);
                    _pmIpAddress = _StrToIp(pmIpAddrIn);
                }
            }
            catch (Exception)
            {
                _UseDiscovery();
                throw;
            }
            
                await _BroadcastUpdates();
            

            NotifyPropertyChanged("UpdateSettings");
        }
        #endregion Private methods

        /// <summary>
        /// Update to use discovery.
        /// </summary>
        private void _UseDiscovery()
        {
            _useDefaultDiscovery = true;
            // A port of -1 and a null address mark that no explicit endpoint is set while
            // discovery is used.
            _pmPortNumber = -1;
            _pmIpAddress = null;
        }

        /// <summary>
        ///    Update external software to contact VitalSim and cause it to reconfigure itself 
        ///    to use PM for data source.  Update the Pm Status information in the UMF.
        /// </summary>
        /// <returns>Nothing.</returns>
        private async Task _BroadcastUpdates()
        {
            if (_useDefaultDiscovery)
            {

                // When discovery is on, the endpoint fields are sent as null, so clients receive
                // no stale address.
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {                    
                    Data = _useDefaultDiscovery,
                    TargetPmIpAddress = null,
                    TargetPmPortNumber = null,
                    CallType= "HubCall",
                    MethodName = "SendPmConnectionSettings"

                });
            }
            else
            {
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {                    
                    Data = _useDefaultDiscovery,
                    TargetPmIpAddress = _pmIpAddress.ToString(),
                    TargetPmPortNumber = _pmPortNumber.ToString(),
                    CallType = "HubCall",
                    MethodName = "SendPmConnectionSettings"

                });
            }

        }
    }
}

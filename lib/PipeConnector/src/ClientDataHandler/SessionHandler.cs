using System.ComponentModel;
using System.Globalization;
using System.Net;
using PipeConnector.GeneralDataHandler;

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// The connector's session: the commands go to it, and State, Connection and ShowAllWaveforms
    /// follow what it reports (PropertyChanged on each change).
    /// </summary>
    public class SessionHandler : SpecificHandler, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal override string Name => "session";

        /// <summary>
        /// One of the ConnectionState numbers.
        /// </summary>
        public int State { get; private set; } = ConnectionState.Disconnected;

        /// <summary>
        /// Whether the connector holds an open device.
        /// </summary>
        public bool Connection { get; private set; }

        private bool showAllWaveforms;
        public bool ShowAllWaveforms
        {
            get => showAllWaveforms;
            set
            {
                showAllWaveforms = value;
                Send("waveforms", value.ToString());
            }
        }

        public void Connect() => Send("connect");
        public void Disconnect() => Send("disconnect");
        public void Disonnect() => Disconnect();
        /// <summary>
        /// Asks for the device and session state.
        /// </summary>
        public void GetDevice() => Send("device");
        public void Simulate() => Send("simulate");
        public void PauseSimulation() => Send("pause");
        public void EndSimulation() => Send("end");
        public void SendManikinIP(IPAddress Address) => Send("manikinip", Address.ToString());
        /// <summary>
        /// Asks to be told when ShowAllWaveforms changes.
        /// </summary>
        public void SubscribeWaveformType() => Send("subscribewaveforms");
        public void GetWaveformOption() => Send("getwaveforms");
        /// <summary>
        /// Makes this client known to the session; its state changes are reported from then on.
        /// </summary>
        public void Announce() => Send("announce");
        public void updateFirmware() => Send("firmware");
        public void updateConversion(string Conversion) => Send("conversion", Conversion);
        public void updateManikinPresent(string ManikinPresent) => Send("manikinpresent", ManikinPresent);
        /// <summary>
        /// "1" shows all waveforms, "0" hides them.
        /// </summary>
        public void updateShowAllWaveforms(string ShowAll) => Send("waveforms", (ShowAll == "1").ToString());

        internal override void Handle(Message Message)
        {
            if (Message.Kind == "state")
            {
                State = int.Parse(Message.Args[0], CultureInfo.InvariantCulture);
                Connection = bool.Parse(Message.Args[1]);
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Connection));
            }
            else if (Message.Kind == "waveforms")
            {
                showAllWaveforms = bool.Parse(Message.Args[0]);
                OnPropertyChanged(nameof(ShowAllWaveforms));
            }
        }

        private void OnPropertyChanged(string Property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Property));
        }
    }
}

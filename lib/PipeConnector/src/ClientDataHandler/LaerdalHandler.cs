using System.ComponentModel;
using LaerdalSimulatorAPI;

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// The manikin the connector is connected to: its name and type as the connector reports them.
    /// </summary>
    public class LaerdalHandler : SpecificHandler, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal override string Name => "laerdal";

        public ManikinNameEnum ManikinType { get; private set; } = ManikinNameEnum.Unknown;

        /// <summary>
        /// The connected manikin's name; empty while there is none.
        /// </summary>
        public string manikin = "";

        /// <summary>
        /// Asks the connector to connect to the manikin; it answers with the manikin's name.
        /// </summary>
        public void InvokeConnection() => Send("connect");

        /// <summary>
        /// Asks to be told the manikin type now and whenever it changes.
        /// </summary>
        public void SubscribeType() => Send("subscribetype");

        internal override void Handle(Message Message)
        {
            if (Message.Kind == "type")
            {
                ManikinType = Enum.Parse<ManikinNameEnum>(Message.Args[0]);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ManikinType)));
            }
            else if (Message.Kind == "manikin")
            {
                manikin = Message.Args[0];
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(manikin)));
            }
        }
    }
}

namespace PipeConnector.ClientDataHandler
{
    /// <summary>
    /// A handler for one kind of data; the MainHandler it is assigned to carries its messages.
    /// </summary>
    public abstract class SpecificHandler
    {
        internal MainHandler Main;

        /// <summary>
        /// The Handler name its messages carry.
        /// </summary>
        internal abstract string Name { get; }

        internal abstract void Handle(Message Message);

        /// <summary>
        /// Does nothing before the handler is assigned to a MainHandler.
        /// </summary>
        protected void Send(string Kind, params string[] Args)
        {
            Main?.Send(new Message { Handler = Name, Kind = Kind, Args = Args });
        }
    }
}

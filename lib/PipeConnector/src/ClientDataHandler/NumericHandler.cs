namespace PipeConnector.ClientDataHandler
{
    public delegate void NumericEventHandler(object sender, NumericEventArgs e);

    public class NumericEventArgs : EventArgs
    {
        /// <summary>
        /// How many new values each channel in Data holds.
        /// </summary>
        public int NewValues { get; }
        public Dictionary<string, double[]> Data { get; }

        public NumericEventArgs(Dictionary<string, double[]> Data)
        {
            this.Data = Data;
            NewValues = Data.Count == 0 ? 0 : Data.Values.First().Length;
        }
    }

    /// <summary>
    /// Receives the channels it subscribed to as NewDataEvent.
    /// </summary>
    public abstract class NumericHandler : SpecificHandler
    {
        public event NumericEventHandler NewDataEvent;

        protected NumericHandler(MainHandler Handler)
        {
            Handler.AssignSpecificHandler(this);
        }

        public void Subscribe(string[] Names)
        {
            Send("subscribe", Names);
        }

        internal override void Handle(Message Message)
        {
            NewDataEvent?.Invoke(this, new NumericEventArgs(Message.Data));
        }
    }

    /// <summary>
    /// The device's samples, processed: a block of values per channel.
    /// </summary>
    public class FilteredHandler : NumericHandler
    {
        public FilteredHandler(MainHandler Handler) : base(Handler) { }
        internal override string Name => "filtered";
    }

    /// <summary>
    /// One value per channel for each breath.
    /// </summary>
    public class BreathByBreathHandler : NumericHandler
    {
        public BreathByBreathHandler(MainHandler Handler) : base(Handler) { }
        internal override string Name => "breath";
    }
}

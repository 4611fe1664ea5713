namespace PipeConnector.GeneralDataHandler
{
    /// <summary>
    /// The session states SessionHandler.State takes. The numbers are those the plug-ins compare
    /// State with: 5 is running, and 2 to 6 is connected to a device.
    /// </summary>
    public static class ConnectionState
    {
        public const int Disconnected = 0;
        public const int Connected = 2;
        public const int Running = 5;
        public const int Paused = 6;
    }
}

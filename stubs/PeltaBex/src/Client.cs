// Stand-in for PeltaBex (see Program.cs): one plug-in's pipe and what it subscribed to.
using PipeConnector;

namespace PeltaBex
{
    internal class Client
    {
        private readonly StreamWriter writer;
        public readonly HashSet<(string Module, string Name)> Variables = new HashSet<(string, string)>();
        public string[] Filtered = Array.Empty<string>();
        public string[] Breath = Array.Empty<string>();
        public bool Session, Waveforms;

        public Client(Stream Pipe)
        {
            writer = new StreamWriter(Pipe) { AutoFlush = true };
        }

        /// <summary>
        /// Called from the handlers and the device's thread. A client that has gone drops the
        /// message; its reader then ends.
        /// </summary>
        public void Send(Message Message)
        {
            try
            {
                lock (writer) writer.WriteLine(Message.ToLine());
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }
    }
}

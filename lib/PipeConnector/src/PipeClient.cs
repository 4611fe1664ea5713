using System.IO.Pipes;

namespace PipeConnector
{
    /// <summary>
    /// One plug-in's connection to the connector program: Start connects, ReadData (run on its
    /// own thread) hands each incoming message to the MainHandler, Close ends both.
    /// </summary>
    public class PipeClient
    {
        private const int ConnectTimeout = 1000;
        private NamedPipeClientStream pipe;
        private StreamReader reader;
        private StreamWriter writer;
        private readonly object sendLock = new object();

        internal event Action<Message> Received;

        /// <summary>
        /// False when no server serves the pipe name within a second.
        /// </summary>
        public bool Start(string Name)
        {
            pipe = new NamedPipeClientStream(".", Name, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(ConnectTimeout);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                pipe.Dispose();
                return false;
            }
            reader = new StreamReader(pipe);
            writer = new StreamWriter(pipe) { AutoFlush = true };
            return true;
        }

        /// <summary>
        /// Returns when the server closes the pipe or Close is called.
        /// </summary>
        public void ReadData()
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Received?.Invoke(Message.FromLine(line));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }

        internal void Send(Message Message)
        {
            lock (sendLock)
            {
                writer.WriteLine(Message.ToLine());
            }
        }

        public void Close()
        {
            pipe?.Dispose();
        }
    }
}

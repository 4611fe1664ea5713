// Stand-in for the RespiScope stethoscope library's device connection (AltaLor.RespiScopeLib):
// a TCP connection to the scope; a playlist goes over it as one line of JSON.
using System.Net.Sockets;
using System.Text;

namespace AltaLor.RespiScopeLib
{
    public class RespiScope
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

        private TcpClient? _client;

        /// <summary>
        /// False once the scope has closed its end (the socket reads as readable with nothing to read).
        /// </summary>
        public bool Connected => _client != null && _client.Connected
            && !(_client.Client.Poll(0, SelectMode.SelectRead) && _client.Available == 0);

        /// <summary>
        /// Opens the connection; when it cannot be made, Connected stays false.
        /// </summary>
        public void Connect(string ip, int port, bool keepAlive)
        {
            Disconnect();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(ip, port).Wait(ConnectTimeout))
                {
                    client.Dispose();
                    return;
                }
            }
            catch (AggregateException ex) when (ex.InnerException is SocketException)
            {
                client.Dispose();
                return;
            }
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
            _client = client;
        }

        public void Disconnect()
        {
            _client?.Dispose();
            _client = null;
        }

        public bool SendPlaylist(Playlist playlist)
        {
            if (!Connected)
                return false;
            try
            {
                byte[] line = Encoding.UTF8.GetBytes(playlist.SerializeToJson() + "\n");
                _client!.GetStream().Write(line, 0, line.Length);
                return true;
            }
            catch (IOException)
            {
                Disconnect();
                return false;
            }
        }
    }
}

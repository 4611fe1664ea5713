// Stand-in for the RespiPro manikin box helper (ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro):
// a TCP connection to the box at the address given. The box's own protocol is not known here:
// the tongue and pneumothorax states are kept and reported by this class, and each change of
// them and each chest-rise update is sent to the box as one line of JSON.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro
{
    public enum EPneumoSide
    {
        LeftLung,
        RightLung
    }

    public enum ERpBoxAndManikinConnectionStatus
    {
        Disconnected,
        RpBoxConnected,
        RpBoxAndManikinConnected
    }

    public interface IRespiProHelper
    {
        Task Connect(bool useDiscovery, IPAddress? ipAddress);
        void Disconnect();
        void ToggleTongue();
        void TogglePneumo(EPneumoSide side);
        ERpBoxAndManikinConnectionStatus GetRespiProConnectionStatus();
        bool GetTongueInflatedStatus();
        bool GetPneumoInflationStatus(EPneumoSide side);
        void UpdateChestRise(double chamber1Volume, double chamber2Volume, double chamber1Flow, double chamber2Flow);
    }

    public class RespiProHelper : IRespiProHelper
    {
        /// <summary>The box's port; the callers do not name one.</summary>
        public const int DefaultPort = 14047;

        private readonly int _port;
        private TcpClient? _client;
        private bool _tongueInflated;
        private readonly Dictionary<EPneumoSide, bool> _pneumoInflated = new() { [EPneumoSide.LeftLung] = false, [EPneumoSide.RightLung] = false };

        public RespiProHelper(int port = DefaultPort)
        {
            _port = port;
        }

        /// <summary>
        /// Connects to the address given. Discovery (no address) cannot be done by this stand-in.
        /// </summary>
        public async Task Connect(bool useDiscovery, IPAddress? ipAddress)
        {
            if (ipAddress == null)
                throw new InvalidOperationException("The RespiPro stand-in cannot discover a box; give its address.");
            Disconnect();
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(ipAddress, _port);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            _client = client;
        }

        public void Disconnect()
        {
            _client?.Dispose();
            _client = null;
        }

        /// <summary>
        /// The box counts as connected while its TCP connection is open; whether a manikin is on it is not known here.
        /// </summary>
        public ERpBoxAndManikinConnectionStatus GetRespiProConnectionStatus()
        {
            return _client?.Connected == true ? ERpBoxAndManikinConnectionStatus.RpBoxConnected : ERpBoxAndManikinConnectionStatus.Disconnected;
        }

        public void ToggleTongue()
        {
            _tongueInflated = !_tongueInflated;
            Send(new { tongueInflated = _tongueInflated });
        }

        public void TogglePneumo(EPneumoSide side)
        {
            _pneumoInflated[side] = !_pneumoInflated[side];
            Send(new { pneumoSide = side.ToString(), pneumoInflated = _pneumoInflated[side] });
        }

        public bool GetTongueInflatedStatus() => _tongueInflated;

        public bool GetPneumoInflationStatus(EPneumoSide side) => _pneumoInflated[side];

        public void UpdateChestRise(double chamber1Volume, double chamber2Volume, double chamber1Flow, double chamber2Flow)
        {
            Send(new { chamber1Volume, chamber2Volume, chamber1Flow, chamber2Flow });
        }

        private void Send(object message)
        {
            if (_client?.Connected != true)
                return;
            try
            {
                byte[] line = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message) + "\n");
                _client.GetStream().Write(line, 0, line.Length);
            }
            catch (IOException)
            {
                Disconnect();
            }
        }
    }
}

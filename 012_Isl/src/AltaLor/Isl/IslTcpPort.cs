/*
 * Connects to the device over TCP and feeds received bytes into the shared receive buffer from a
 * background task. Open resets the buffer, connects, then starts ReadLoop on the new stream. Close
 * clears the client and stream fields before disposing the client. ReadLoop compares the field
 * with its own stream to tell a local close from a remote one, and closes the port itself when the
 * device ends the connection.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AltaLor.Isl
{
    /// <summary>
    /// The device link over TCP (a networked device). A background reader collects received bytes
    /// and, with AutoProcessRxBuffer (on by default here), raises framed messages as they complete.
    /// The port closes when the device ends the connection.
    /// </summary>
    public class IslTcpPort : IslPort, ICommsInterface
    {
        public event EventHandler Opened;
        public event EventHandler Closed;

        public string Host { get; }
        public int Port { get; }
        public bool IsOpen => _client?.Connected ?? false;

        TcpClient _client;
        NetworkStream _stream;

        public IslTcpPort(string host, int port)
        {
            Host = host;
            Port = port;
            AutoProcessRxBuffer = true;
        }

        public void Open()
        {
            ResetRxBuffer();
            _client = new TcpClient();
            _client.Connect(Host, Port);
            _stream = _client.GetStream();
            // Hands the reader this exact stream, so it can later detect that the field has moved
            // on.
            var stream = _stream;
            Task.Run(() => ReadLoop(stream));
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            var client = _client;
            if (client == null)
                return;
            // Clearing the fields first makes a second Close return early and marks the reader's
            // stream as closed from this side.
            _client = null;
            _stream = null;
            client.Dispose();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Close();
        }

        protected override void TransmitRaw(byte[] array)
        {
            var stream = _stream ?? throw new InvalidOperationException("Port is not open.");
            stream.Write(array, 0, array.Length);
        }

        void ReadLoop(NetworkStream stream)
        {
            var data = new byte[4096];
            try
            {
                int count;
                // Read returns 0 when the device ends the connection, which ends the loop.
                while ((count = stream.Read(data, 0, data.Length)) > 0)
                {
                    // Runs on the reader task, so ProcessRxBuffer and any message events it raises
                    // happen on that background thread.
                    _syncRxBuffer.Append(data, count);
                    if (AutoProcessRxBuffer)
                        ProcessRxBuffer();
                }
            }
            catch (Exception) when (_stream != stream)
            {
                // Closed from this side while reading.
                return;
            }
            catch (System.IO.IOException)
            {
            }
            // Reached on a normal end of stream or an IOException. Only the reader of the current
            // stream closes the port, so a reader left over from an earlier connection leaves a
            // newer one open.
            if (_stream == stream)
                Close();
        }
    }
}

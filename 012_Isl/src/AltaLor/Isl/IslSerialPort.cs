using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Microsoft.Win32;

namespace AltaLor.Isl
{
    /// <summary>
    /// The device link over a serial port (the device's USB virtual COM port). Received bytes are
    /// collected in the receive buffer and, with AutoProcessRxBuffer (on by default here), framed
    /// messages are raised as soon as they are complete.
    /// </summary>
    public class IslSerialPort : IslPort, ICommsInterface
    {
        public const int BaudRate = 115200;

        public event EventHandler Opened;
        public event EventHandler Closed;

        public string PortName { get; }
        public bool IsOpen => _port.IsOpen;

        readonly SerialPort _port;
        readonly object _rxLock = new object();

        public IslSerialPort(string portName)
        {
            PortName = portName;
            AutoProcessRxBuffer = true;
            _port = new SerialPort(portName, BaudRate, Parity.None, 8, StopBits.One);
            _port.DataReceived += Port_DataReceived;
        }

        /// <summary>
        /// Serial ports a USB device provides: on Windows the COM ports the USB serial drivers
        /// registered, elsewhere the ttyUSB and ttyACM devices.
        /// </summary>
        public static string[] DetectUsbDevices()
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
                if (key == null)
                    return new string[0];
                var ports = new List<string>();
                foreach (var name in key.GetValueNames())
                {
                    if ((name.Contains("USB", StringComparison.OrdinalIgnoreCase) || name.Contains("VCP", StringComparison.OrdinalIgnoreCase))
                        && key.GetValue(name) is string port)
                        ports.Add(port);
                }
                return ports.ToArray();
            }
            return SerialPort.GetPortNames()
                .Where(p => p.Contains("ttyUSB") || p.Contains("ttyACM"))
                .ToArray();
        }

        public void Open()
        {
            ResetRxBuffer();
            _port.Open();
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            if (!_port.IsOpen)
                return;
            _port.Close();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Close();
            _port.Dispose();
        }

        protected override void TransmitRaw(byte[] array)
        {
            _port.Write(array, 0, array.Length);
        }

        void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_rxLock)
            {
                if (!_port.IsOpen)
                    return;
                int count = _port.BytesToRead;
                if (count <= 0)
                    return;
                var data = new byte[count];
                try
                {
                    count = _port.Read(data, 0, count);
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // Closed on another thread between the IsOpen check and the read.
                    return;
                }
                _syncRxBuffer.Append(data, count);
                if (AutoProcessRxBuffer)
                    ProcessRxBuffer();
            }
        }
    }
}

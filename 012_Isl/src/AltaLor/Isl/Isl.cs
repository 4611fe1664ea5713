/*
 * Drives a device through an ICommsInterface. Commands and settings are built as protobuf
 * messages, serialized, and passed to TransmitBytes with a MessageType tag. Replies arrive through
 * ValidMessageReceived, are parsed by type, cached, and raised again as this class's own events.
 * Most senders throw InvalidOperationException unless the port exists and is open. The
 * _modelQueued flag links EnqueueModel, StartSimulation and StopSimulation, so a start sends the
 * model first unless it was queued through the overload.
 */
using System;
using Google.Protobuf;
using AltaLor;
using AltaLor.Isl;

namespace AltaLor.Isl
{
    public class Isl : IDisposable
    {
        /// <summary>
        /// SetDataRateDivider sets the option fields it does not change to NaN.
        /// </summary>
        internal const float IgnoreValue = float.NaN;

        #region Public Properties

        public bool IsOpen { get { if (_port == null) return false; else return _port.IsOpen; } }
        public bool AutoUpdateModel { get; set; } = true;

        private LungModel _model = LungModel.AdultNormal();

        public LungModel Model
        {
            get
            {
                return _model;
            }
            // The model is always stored, but it is sent at once only when the port is open and
            // AutoUpdateModel is set.
            set
            {
                _model = value;
                if (_port == null)
                    return;
                if (!_port.IsOpen) 
                    return;
                if (AutoUpdateModel) //Re-send model
                {
                    EnqueueModel();
                }
            }
        }

        public IslStatus LastStatus { get { return _lastStatus; } }

        #endregion

        #region Public Events

        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<StatusReceivedEventArgs> StatusReceived;
        public event EventHandler<LungDataReceivedEventArgs> LungDataReceived;
        public event EventHandler<LungNvmReceivedEventArgs> LungNvmReceived;

        #endregion

        #region Public Methods

        /// <summary>
        /// The instance subscribes to the port's events here, and Dispose also disposes this port.
        /// </summary>
        public Isl(ICommsInterface intf)
        {
            _port = intf;
            _port.Opened += _port_Opened;
            _port.Closed += _port_Closed;
            _port.ValidMessageReceived += _port_ValidMessageReceived;
        }

        public static string[] DetectDevices()
        {
            return IslSerialPort.DetectUsbDevices();
        }

        public void Open()
        {
            if (_port == null)
                throw new InvalidOperationException("Cannot connect: no device specified.");

            _port.Open();
        }

        public void Close()
        {
            if(_port != null)
                _port.Close();
        }

        /// <summary>
        /// This overload serializes the current model's update message and sends it, but does not
        /// set _modelQueued.
        /// </summary>
        public void EnqueueModel()
        {
            if (_port == null)
                throw new InvalidOperationException("Cannot update model: connection not established.");
            if (!_port.IsOpen)
                throw new InvalidOperationException("Cannot update model: connection not established.");

            var data = _model.ToUpdateMessage().ToByteArray();

            _port.TransmitBytes(data, MessageType.LungUpdateModel);
        }

        /// <summary>
        /// The flag is set only after the send returns, so if the send throws the new model is
        /// stored but the flag stays false.
        /// </summary>
        public void EnqueueModel(LungModel model)
        {
            _model = model;
            EnqueueModel();
            _modelQueued = true;
        }

        /// <summary>
        /// Only the overload that takes a model sets _modelQueued, so a start after a plain
        /// EnqueueModel call sends the model again.
        /// </summary>
        public void StartSimulation()
        {
            //Enqueue model if it hasn't been yet
            if (!_modelQueued)
            {
                EnqueueModel();
            }

            SendSimpleCommand(LungCommandId.LungCommandStartSim);
        }

        /// <summary>
        /// If the command throws, the flag stays set; otherwise the next StartSimulation sends the
        /// model again.
        /// </summary>
        public void StopSimulation()
        {
            SendSimpleCommand(LungCommandId.LungCommandStopSim);
            _modelQueued = false;
        }

        public void ClearModelBuffer()
        {
            SendSimpleCommand(LungCommandId.LungCommandClearModelBuffer);
        }

        public void RequestStatus()
        {
            SendSimpleCommand(LungCommandId.LungCommandGetStatus);
        }

        public void SetDataRateDivider(int divider)
        {
            // Zero and negative dividers are rejected before the port is checked.
            if (divider <= 0)
            {
                throw new ArgumentOutOfRangeException("divider", "Divider must be between >= 0.");
            }

            if (_port == null)
                throw new InvalidOperationException("Cannot update data rate divider: connection not established.");
            if (!_port.IsOpen)
                throw new InvalidOperationException("Cannot update data rate divider: connection not established.");

            var msg = new LungSetOptionsMessage()
            {
                 DataRateDivider = divider,
                 PistonDiameter = IgnoreValue,
                 LeadScrewLength = IgnoreValue,
                 LeadScrewPitch = IgnoreValue  
            };

            var data = msg.ToByteArray();

            _port.TransmitBytes(data, MessageType.LungSetOptions);
        }

        public void RequestNvmSettings()
        {
            SendSimpleCommand(LungCommandId.LungCommandSendNvm);
        }
        public void SaveNvmSettings(NvmSettings nvm)
        {
            var msg = nvm.ToMessage();
            var data = msg.ToByteArray();
            _port.TransmitBytes(data, MessageType.LungNvm);
        }

        void SendSimpleCommand(LungCommandId id)
        {
            if (_port == null)
                throw new InvalidOperationException("Cannot send command: connection not established.");
            if (!_port.IsOpen)
                throw new InvalidOperationException("Cannot send command: connection not established.");

            var data = (new LungSimpleCommandMessage() { CommandId = id }).ToByteArray();

            _port.TransmitBytes(data, MessageType.LungSimpleCommand);
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Each payload is parsed with the protobuf parser for its type and cached before the event
        /// is raised; LastStatus exposes only the status. Any other message type throws
        /// NotImplementedException into the code that raised the port's event.
        /// </summary>
        private void _port_ValidMessageReceived(object sender, ValidMessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case MessageType.LungData:
                    _lastData = new LungData(LungDataMessage.Parser.ParseFrom(e.Data));
                    LungDataReceived?.Invoke(this, new LungDataReceivedEventArgs(_lastData));
                    break;
                case MessageType.LungStatus:
                    _lastStatus = new IslStatus(LungStatusMessage.Parser.ParseFrom(e.Data));
                    StatusReceived?.Invoke(this, new StatusReceivedEventArgs(_lastStatus));
                    break;
                case MessageType.LungNvm:
                    _lastNvm = new NvmSettings(LungNvmSettingsMessage.Parser.ParseFrom(e.Data));
                    LungNvmReceived?.Invoke(this, new LungNvmReceivedEventArgs(_lastNvm));
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private void _port_Closed(object sender, EventArgs e)
        {
            Closed?.Invoke(this, e);
        }

        private void _port_Opened(object sender, EventArgs e)
        {
            Opened?.Invoke(this, e);
        }

        #endregion

        #region Private Fields

        ICommsInterface _port;
        IslStatus _lastStatus;
        LungData _lastData;
        NvmSettings _lastNvm;

        bool _modelQueued = false;

        #endregion

        #region Event Argument Classes

        public class StatusReceivedEventArgs : EventArgs
        {
            public IslStatus Status { get; private set; }
            public StatusReceivedEventArgs(IslStatus stat)
            {
                Status = stat;
            }
        }

        public class LungDataReceivedEventArgs : EventArgs
        {
            public LungData Data { get; private set; }
            public LungDataReceivedEventArgs(LungData data)
            {
                Data = data;
            }
        }

        public class LungNvmReceivedEventArgs : EventArgs
        {
            public NvmSettings NvmSettings { get; private set; }
            public LungNvmReceivedEventArgs(NvmSettings nvmSettings)
            {
                NvmSettings = nvmSettings;
            }

            /// <summary>
            /// Builds the settings object from the received protobuf message.
            /// </summary>
            public LungNvmReceivedEventArgs(LungNvmSettingsMessage msg)
            {
                NvmSettings = new NvmSettings(msg);
            }
        }

        #endregion

        #region IDispose Implementation

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The body runs once, and later calls do nothing; the port is disposed only on the path
        /// from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if(_port != null)
                        _port.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}

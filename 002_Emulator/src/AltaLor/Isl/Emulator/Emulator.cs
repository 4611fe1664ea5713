/*
 * Emulates the lung device over a serial port by stepping a VirtualPatient model with a
 * spontaneous effort profile and sending its state as LungData protobuf messages. RunEmulator
 * opens the port and polls: while a simulation runs, each pass steps the model ModelHz/UpdateHz
 * times, sends every DataRateDivider-th step and then sleeps. Incoming messages are handled on the
 * port's event thread, where they start or stop the run, change the divider or load new
 * compliances, resistances and profile. The profile list is the only state shared under a lock;
 * the run flag and counters are shared without one. Nothing is sent until a start command arrives.
 */
using ASLServer.VirtualPatient;
using Google.Protobuf;
using AltaLor.Isl;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace AltaLor.Isl.Emulator
{
    internal class Emulator
    {
        public int DataRateDivider { get; set; }
        public int ModelHz { get; set; }
        public int UpdateHz { get; set; }

        private IslSerialPort _islPort;
        private CancellationToken _ct;
        private readonly ILogger<Emulator> _log;
        private string _portName;

        private VirtualPatient _model;
        private List<float> _spont;
        private int _spontIndex;

        private bool _simRunning;
        private float _loopTime;
        private int _breathCount;

        private int _divideCount;

        public Emulator(ILogger<Emulator> logger, string portName)
        {
            _log = logger;
            _portName = portName;

            _model = new VirtualPatient();
            _spont = new List<float>();

            _simRunning = false;
            _divideCount = 0;

            DataRateDivider = 1;
            // The device's loop rate: LoopTime and the data rate divider count its ticks, 2000 a
            // second, as the SDK reads them.
            ModelHz = 2000;
            UpdateHz = 32;
        }

        public async Task RunEmulator(CancellationToken ct)
        {
            this._ct = ct;

            // A second call to RunEmulator closes and releases the port from the previous call
            // before opening a new one.
            if (_islPort != null)
            {
                _islPort.Close();
                _islPort.Dispose();
            }

            // Seeding the profile with one zero entry lets the model step with zero effort until
            // UpdateModel supplies a real profile.
            _spont.Clear();
            _spont.Add(0);
            _spontIndex = 0;

            _islPort = new IslSerialPort(_portName);
            _log.Log(LogLevel.Information, "Opening serial port " + _portName);

            try
            {
                // The handlers are attached before Open, so messages that arrive once the port is
                // open reach them.
                _islPort.ValidMessageReceived += _islPort_ValidMessageReceived;
                _islPort.InvalidMessageReceived += _islPort_InvalidMessageReceived;

                _islPort.Open();

                for (; ; )
                {
                    // Cancellation is checked once per pass, so stopping can take up to one pass
                    // plus its sleep (about 31 ms running, 100 ms idle).
                    if (_ct.IsCancellationRequested)
                    {
                        _log.Log(LogLevel.Information, "Serial port cancellation requested.");
                        break;
                    }

                    if (_simRunning)
                    {
                        // time model runs before pausing, in milliseconds.
                        int iterations = ModelHz / UpdateHz;
                        // With the defaults, iterations is 2000/32 = 62 by integer division, delay
                        // is (int)31.25 = 31 ms and dt is 0.0005 s. So each pass covers 31 ms of
                        // model time, and 32 passes give 1984 steps rather than 2000.
                        int delay = (int)(1000.0 / UpdateHz);
                        double dt = 1.0 / ModelHz;

                        if (_spont.Count > 0)
                        {
                            for (int i = 0; i < iterations; i++)
                            {
                                // The profile is swapped under its lock by UpdateModel, on the
                                // port's thread; an empty one stops the stepping.
                                float effort;
                                lock (_spont)
                                {
                                    // This break leaves only the stepping loop, so the pass still
                                    // sleeps before the next check.
                                    if (_spont.Count == 0) break;
                                    effort = _spont[_spontIndex];
                                }
                                var data = _model.Iteration(0, effort, dt);

                                // Post-increment sends the first of every DataRateDivider model
                                // steps; with divider 4 steps 0,4,8... are sent, so at 2000 Hz the
                                // port sees 500 messages per second.
                                if (_divideCount++ == 0)
                                {
                                    await SendLungData(data);
                                }

                                if (_divideCount == DataRateDivider)
                                {
                                    _divideCount = 0;
                                }

                                // The profile holds BreathProfileGenerator.SamplingRate (500)
                                // entries a second, so each entry lasts 4 steps at 2000 Hz.
                                lock (_spont)
                                {
                                    // Because the test uses _loopTime + 1, the first advance comes
                                    // after the fourth step, when _loopTime is 3, then at 7, 11
                                    // and so on. This keeps the index in step with whole profile
                                    // entries.
                                    if ((_loopTime + 1) % (ModelHz / BreathProfileGenerator.SamplingRate) == 0) _spontIndex++;
                                    // Wraps the profile so it repeats; with a 4-entry profile the
                                    // index runs 0,1,2,3,0... The profile is one breath, so each
                                    // wrap starts the next.
                                    if (_spontIndex >= _spont.Count) { _spontIndex = 0; _breathCount++; }
                                }
                                // Counts model steps (the device's loop ticks) since StartSim, not
                                // milliseconds; it is sent as LoopTime.
                                _loopTime++;
                            }
                        }

                        // Thread.Sleep blocks the calling thread for the whole delay; the loop
                        // relies on it to pace model time against real time.
                        Thread.Sleep(delay);
                    }
                    else
                    {
                        // While idle, the loop yields and then polls every 100 ms for a start
                        // command.
                        await Task.Yield();
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from opening, stepping or sending end up here, and they end the
                // run. Parse errors in the message handlers are raised on the port's thread, not
                // here.
                _log.Log(LogLevel.Error, "Exception: " + ex.Message);
            }
        }

        private static void MicrosecondDelay(Int64 us)
        {
            var sw = Stopwatch.StartNew();
            // Multiplying by Stopwatch.Frequency and dividing by one million converts microseconds
            // to Stopwatch ticks; at a 10 MHz frequency, 5 µs gives 50 ticks.
            var ticks = ((us * Stopwatch.Frequency) / (1000 * 1000));
        }

        private void SetOptions(byte[] data)
        {
            var opts = LungSetOptionsMessage.Parser.ParseFrom(data);

            _log.Log(LogLevel.Information, "SetOptions: Change data rate divider to {0}", opts.DataRateDivider);
            // Takes effect on the next model step, which is sent: the count restarts, so a divider
            // lowered below the count reached so far still matches.
            DataRateDivider = opts.DataRateDivider;
            _divideCount = 0;
        }

        private void SimpleCommand(byte[] data)
        {
            var cmd = LungSimpleCommandMessage.Parser.ParseFrom(data);

            // Command ids other than these four are ignored without a log entry.
            switch (cmd.CommandId)
            {
                case LungCommandId.LungCommandStartSim:
                    StartSim();
                    break;
                case LungCommandId.LungCommandStopSim:
                    StopSim();
                    break;
                case LungCommandId.LungCommandGetStatus:
                    GetStatus();
                    break;
                case LungCommandId.LungCommandClearModelBuffer:
                    ClearModelBuffer();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the model state into the message, narrowing each double to float. Barometric
        /// pressure is a fixed value and the secondary piston volume is always 0.
        /// </summary>
        private async Task SendLungData(LungModelState data)
        {
            var msg = new LungDataMessage();
            msg.AirwayPressure = (float)data.AirwayPressure;
            msg.BarometricPressure = 1033.3f;
            msg.BreathCount = _breathCount;
            msg.LoopTime = _loopTime;
            msg.ModelPressureLeft = (float)data.PressureLeft;
            msg.ModelPressureRight = (float)data.PressureRight;
            msg.ModelVolumeLeft = (float)data.VolumeLeft;
            msg.ModelVolumeRight = (float)data.VolumeRight;
            msg.PistonVolumePrimary = (float)data.VolumeTotal;
            msg.PistonVolumeSecondary = 0;
            msg.SpontBreathPressure = (float)data.SpontaneousBreathPressure;
            msg.TrachealPressure = (float)data.TrachealPressure;

            ProtoPreconditions.CheckNotNull(msg, "message");
            // The buffer is sized to the message exactly. CheckNoSpaceLeft throws if WriteTo wrote
            // fewer bytes, so no partly filled frame is sent.
            byte[] array = new byte[msg.CalculateSize()];
            CodedOutputStream output = new CodedOutputStream(array);
            msg.WriteTo(output);
            output.CheckNoSpaceLeft();

            // The null-conditional call skips sending if the port has not been created.
            _islPort?.TransmitBytes(array, MessageType.LungData);
            await Task.Yield();
        }

        private void StartSim()
        {
            // A repeated start is logged and leaves the counters and profile position of the
            // running simulation untouched.
            if (_simRunning)
            {
                _log.Log(LogLevel.Warning, "Start simulation requested, but simulation is already running.");
                return;
            }

            _log.Log(LogLevel.Information, "Start simulation");
            _spontIndex = 0;
            _simRunning = true;

            _loopTime = 0;
            // The breath count starts at 1 and goes up on each profile wrap, so the first breath
            // is numbered 1.
            _breathCount = 1;
            _divideCount = 0;
        }

        private void StopSim()
        {
            _log.Log(LogLevel.Information, "Stop simulation");
            // Stopping keeps the loop time, breath count and profile index; the next StartSim
            // resets them.
            _simRunning = false;
        }

        private void GetStatus()
        {
            _log.Log(LogLevel.Information, "Get status requested, but currently unimplemented.");
        }

        private void ClearModelBuffer()
        {
            _log.Log(LogLevel.Information, "Model buffer clear requested, but currently unimplemented.");
        }

        private void UpdateModel(byte[] data)
        {
            // Throws if the bytes do not parse, on the port's event thread, before any model value
            // is changed.
            var model = LungUpdateModelMessage.Parser.ParseFrom(data);
            _log.Log(LogLevel.Information, "Updating lung model");

            ComplianceTable cLeft;
            cLeft.c_s0_a0 = model.CLeftS0A0;
            cLeft.c_s0_a1 = model.CLeftS0A1;;
            cLeft.c_s1_a0 = model.CLeftS1A0;;
            cLeft.c_s1_a1 = model.CLeftS1A1;;
            cLeft.c_s1_a2 = model.CLeftS1A2;;
            cLeft.c_s1_a3 = model.CLeftS1A3;;
            cLeft.c_s2_a0 = model.CLeftS2A0;;
            cLeft.c_s2_a1 = model.CLeftS2A1;;
            cLeft.c_s3_a0 = model.CLeftS3A0;;
            cLeft.c_s3_a1 = model.CLeftS3A1;;
            cLeft.c_s3_a2 = model.CLeftS3A2;;
            cLeft.c_s3_a3 = model.CLeftS3A3;;
            cLeft.c_s4_a0 = model.CLeftS4A0;;
            cLeft.c_s4_a1 = model.CLeftS4A1;;
            cLeft.c_v0 = model.CLeftV0;;
            cLeft.c_v1 = model.CLeftV1;;
            cLeft.c_v2 = model.CLeftV2;;
            cLeft.c_v3 = model.CLeftV3;;

            ComplianceTable cRight;
            cRight.c_s0_a0 = model.CRightS0A0;
            cRight.c_s0_a1 = model.CRightS0A1;;
            cRight.c_s1_a0 = model.CRightS1A0;;
            cRight.c_s1_a1 = model.CRightS1A1;;
            cRight.c_s1_a2 = model.CRightS1A2;;
            cRight.c_s1_a3 = model.CRightS1A3;;
            cRight.c_s2_a0 = model.CRightS2A0;;
            cRight.c_s2_a1 = model.CRightS2A1;;
            cRight.c_s3_a0 = model.CRightS3A0;;
            cRight.c_s3_a1 = model.CRightS3A1;;
            cRight.c_s3_a2 = model.CRightS3A2;;
            cRight.c_s3_a3 = model.CRightS3A3;;
            cRight.c_s4_a0 = model.CRightS4A0;;
            cRight.c_s4_a1 = model.CRightS4A1;;
            cRight.c_v0 = model.CRightV0;
            cRight.c_v1 = model.CRightV1;;
            cRight.c_v2 = model.CRightV2;;
            cRight.c_v3 = model.CRightV3;;

            _model.SetCompliances(cLeft, cRight);

            ResistanceType parabX;
            // Parabolic maps to X500 and Mixed to X100; any other value, including unset, means no
            // parabolic resistance.
            if (model.Parabolic == ParabolicResistorType.LungParabolicParabolic)
                parabX = ResistanceType.X500;
            else if (model.Parabolic == ParabolicResistorType.LungParabolicMixed)
                parabX = ResistanceType.X100;
            else
                parabX = ResistanceType.None;

            _model.SetResistances(
                model.RTracheaIn,
                model.RTracheaOut,
                model.RLeftIn,
                model.RLeftOut,
                model.RRightIn,
                model.RRightOut,
                parabX);

            lock (_spont)
            {
                _spont.Clear();
                // Take copies at most SpontaneousProfileLength entries. A length larger than the
                // array copies the whole array, and a length of 0 leaves the profile empty.
                _spont.AddRange(model.SpontaneousProfile.Take(model.SpontaneousProfileLength));
                // The new profile starts from its first entry; the breath count is not changed by
                // the swap.
                _spontIndex = 0;
            }
        }

        private void _islPort_InvalidMessageReceived(object? sender, InvalidMessageReceivedEventArgs e)
        {
            _log.Log(LogLevel.Error, "Invalid message received.");
        }

        /// <summary>
        /// Runs on the serial port's event thread, so these setters change fields the run loop
        /// reads without locking; only the spontaneous profile is swapped under its lock.
        /// </summary>
        private void _islPort_ValidMessageReceived(object? sender, ValidMessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case MessageType.LungSetOptions:
                    SetOptions(e.Data);
                    break;
                case MessageType.LungSimpleCommand:
                    SimpleCommand(e.Data);
                    break;
                case MessageType.LungUpdateModel:
                    UpdateModel(e.Data);
                    break;
                default:
                    // Unknown message types are logged and otherwise ignored, so the link stays
                    // open.
                    _log.Log(LogLevel.Warning, "Unsupported message type {0} received.", e.MessageType);
                    break;
            }
        }
    }
}

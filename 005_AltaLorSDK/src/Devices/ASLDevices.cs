/*
 * Wraps one lung-simulator connection. Connect opens a TCP port when the address parses as an IP
 * address and a serial port otherwise, and Start, Stop and Disconnect drive the simulation on the
 * resulting Isl.Isl object. Lung settings flow from an SDK LungModel through SetLungModel into the
 * shared Isl model iModel and a breath profile. SetModel then enqueues that model on the device
 * and raises OnLungModelChanged. Incoming samples land in a semaphore-guarded buffer and are also
 * forwarded to OnNewLungData and the pipeline; GetBuffer later drains the buffer into RawData
 * records. The address, resistances, compliance, effort, rate and inertance table are static, so
 * every Device instance shares them.
 */
using Handlers;
using AltaLor.Isl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.Logger;
using AltaLor.SDK.Models;
using AltaLor.SDK.PipeLines;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using LungData = AltaLor.Isl.LungData;
using LungModel = AltaLor.SDK.Models.LungModel;
using RawData = AltaLor.SDK.DataModels.ASLData.RawData;


namespace AltaLor.SDK.Devices
{
    /// <summary>
    /// Pairs one received sample with the Isl model in force when it arrived, so GetBuffer converts
    /// each sample with the resistances and compliances that applied to it.
    /// </summary>
    public class LungModelAndData
    {
        public Isl.LungModel Model { get; set; }
        public LungData Data { get; set; }
    }
    internal class LimitedFifo<T> : List<T>
    {
        public int Limit { get; set; }
        public LimitedFifo()
        {
            Limit = 100;
        }
        public LimitedFifo(int limit)
        {
            Limit = limit;
        }
        /// <summary>
        /// This hides List.Add rather than overriding it, so trimming happens only when Add is
        /// called through a LimitedFifo reference. After appending, the oldest items are removed
        /// while Count is at least Limit, so with Limit 100 the list settles at 99 items.
        /// </summary>
        public new void Add(T item)
        {
            base.Add(item);
            while (Count >= Limit) RemoveAt(0);
        }
    }
    public class Device
    {
        /// <summary>
        /// Static, so the constructor, Connect and DetectDevice of any instance change the address
        /// that every Device sees.
        /// </summary>
        public static string DeviceAddress { get; set; } = "default";
        private IslType _islType = IslType.ISL4;
        /// <summary>
        /// Setting the type points ActiveInertanceTable at the matching static table; ASL5000 has
        /// no case, so the table stays as it was. The table reaches iModel and the open device's
        /// model by reference, and SetModel also copies it value by value into each model it
        /// enqueues.
        /// </summary>
        public IslType DeviceType
        {
            get { return _islType; }
            set
            {
                _islType = value;
                switch (_islType)
                {
                    case IslType.ISL3:
                        ActiveInertanceTable = IntertanceTable_ISL3;
                        break;
                    case IslType.ISL4:
                        ActiveInertanceTable = IntertanceTable_ISL4;
                        break;
                }
                if (iModel != null)
                {
                    iModel.InertanceTable = ActiveInertanceTable;
                    if (islDevice != null && islDevice.Model != null)
                    {
                        islDevice.Model.InertanceTable = ActiveInertanceTable;
                    }
                }
            }
        }

        // Initialize with a fixed-size array
        public static double[,] ActiveInertanceTable = new double[6, 6]
        {
            { 120, 35,  8,   2.9, 0.8,   0.1 },
            { 40,  15,  7,   0.8, 0.02,  0.005 },
            { 13,  5,   1.2, 0.15,0.024, 0.004 },
            { 7,   2.5, 0.6, 0.1, 0.018, 0.002 },
            { 3,   1.6, 0.4, 0.08,0.005, 0.002 },
            { 1.5, 1,   0.2, 0.05,0.006, 0.0008 }
        };

        // Inductance Tables
        public static readonly double[,] IntertanceTable_ISL3 = new double[6, 6]
        {
            { 120, 35,  8,   2.9, 0.8,   0.1 },
            { 40,  15,  7,   0.8, 0.02,  0.005 },
            { 7,   12,  2,   0.25,0.1,   0 },
            { 5,   3,   0.6, 0.015,0,    0 },
            { 3,   1.8, 0.3, 0.05, 0,    0 },
            { 1.5, 1.2, 0.15,0,    0,    0 }
        };
        public static readonly double[,] IntertanceTable_ISL4 = new double[6, 6]
        {
            { 120, 35,  8,   2.9, 0.8,   0.1 },
            { 40,  15,  7,   0.8, 0.02,  0.005 },
            { 7,   12,  2,   0.25,0.1,   0 },
            { 5,   3,   0.6, 0.015,0,    0 },
            { 3,   1.8, 0.3, 0.05, 0,    0 },
            { 1.5, 1.2, 0.15,0,    0,    0 }
        };
        public static AslStateEnum State { get; set; }
        public string ErrorMessage { get; private set; }
        public static AslRunMode Mode { get; set; }

        public enum AslRunMode : int
        {
            LungModel = 0,
            Scenario = 1,
            PhysMod = 2,
        }

        public enum AslStateEnum : byte
        {
            UNCONNECTED = 0,
            CONNECTING = 1,
            CONNECTED = 2,
            INITIALIZESIMULATION = 3,
            SIMULATIONSTARTED = 4,
            SIMULATING = 5,
            PAUSED = 6,
            STOPSIMULATION = 7,
            DISCONNECTING = 8,
            WAITING = 9,
            ERROR = 10,
        }

        public enum DeviceStates
        {
            Disconnecting = 0,
            Disconnected = 1,
            Connecting = 2,
            Connected = 3,
            Running = 4,
            Paused = 5,
            Stopped = 6,
            Error = 7,
        }
        /// <summary>
        /// A public field: writing it directly skips the Status setter and raises no
        /// OnDeviceStateChanged. Connect reads it for its guard.
        /// </summary>
        public DeviceStates _status = DeviceStates.Disconnected;
        public DeviceStates Status
        {
            get { return _status; }
            // The event fires on every assignment, even when the value is unchanged. A successful
            // Connect reports Disconnected, Connecting and Connected, and the Opened handler may
            // report Connected once more.
            set
            {
                _status = value;
                OnDeviceStateChanged?.Invoke(this, _status);
            }
        }


        Isl.Isl islDevice = null;
        public string ConnectionType;

        private int _dataRate = 4;

        /// <summary>
        /// The setter forwards the value to the open device, if there is one, and to the pipeline.
        /// Start and the Opened handler send it again, so a value set while disconnected still
        /// takes effect after connecting.
        /// </summary>
        public int DataRate
        {
            get { return _dataRate; }
            set
            {
                _dataRate = value;
                islDevice?.SetDataRateDivider(_dataRate);
                LocalPipeline.DataRate = _dataRate;
            }
        }

        /// <summary>
        /// Asynchronous lock for ASL interfacing "control".
        /// </summary>
        private readonly SemaphoreSlim _aslControlLock = new SemaphoreSlim(1, 1);
        public LungModel CurrentModel;
        public List<LungModel> ModelQueue;
        public List<LungModel> Enqueue;
        private bool _simulating = false;
        /// <summary>
        /// A single model instance that SetLungModel rewrites in place and that SetLungModel and
        /// Start enqueue each time.
        /// </summary>
        public Isl.LungModel iModel = Isl.LungModel.AdultNormal();
        /// <summary>
        /// A shared profile generator: SetLungModel reconfigures it and copies its PressureProfile
        /// into iModel.
        /// </summary>
        BreathProfileGenerator prof = new BreathProfileGenerator();
        public static INIConfigHandler _iniHandler;


        IslTcpPort islConnectionTcp;
        IslSerialPort islConnectionSerial;

        public readonly PipeLine LocalPipeline;
        private readonly ILoggerService _logger;
        private bool _isStopClicked = false;
        private ASLAnalogRawData _currentAnalogData = new ASLAnalogRawData();

        /// <summary>
        /// SetDefaultModel runs before any connection exists, so its SetModel call only raises
        /// OnLungModelChanged, which has no subscribers yet; the model reaches hardware when Start
        /// enqueues iModel.
        /// </summary>
        public Device(ILoggerService logger, string deviceAddress)
        {
            _iniHandler = new INIConfigHandler(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            _logger = logger;
            LocalPipeline = new PipeLine(logger);
            DeviceAddress = deviceAddress;
            SetDefaultModel();
        }
        /// <summary>
        /// Builds the starting model from the static defaults (for example resistance 13, rate 15,
        /// compliance 20, unless another instance or SetInitialRCERR changed them) plus fixed rise
        /// and release values. ComplianceLeft and ComplianceRight keep their SimplifiedLungModels
        /// starting values, and those, not Compliance, set iModel's compliances.
        /// </summary>
        private void SetDefaultModel()
        {
            //Lung Model
            CurrentModel = new LungModel();
            CurrentModel.SimplifiedLungModel = new SimplifiedLungModels();
            CurrentModel.SimplifiedLungModel.ResistanceIn = ResistanceIn;
            CurrentModel.SimplifiedLungModel.ResistanceOut = ResistanceOut;
            CurrentModel.SimplifiedLungModel.RespiratoryRate = RespRate;

            CurrentModel.SimplifiedLungModel.ExpPressure = EffotExp;
            CurrentModel.SimplifiedLungModel.Effort = Effort;
            CurrentModel.SimplifiedLungModel.Compliance = Compliance;
            CurrentModel.SimplifiedLungModel.InspHold = 0;
            CurrentModel.SimplifiedLungModel.InspRelease = 24;
            CurrentModel.SimplifiedLungModel.InspRise = 26;

            CurrentModel.SimplifiedLungModel.ExpRise = 0;
            CurrentModel.SimplifiedLungModel.ExpRelease = 0;
            CurrentModel.SimplifiedLungModel.ExpHold = 0;
            SetLungModel(CurrentModel, true);
        }

        /// <summary>
        /// Takes the first detected device. A null or empty result keeps the current address. The
        /// static address is updated, so a later Connect() without an argument uses it.
        /// </summary>
        public string DetectDevice()
        {
            string[] connectedDevices = Isl.Isl.DetectDevices();
            if (connectedDevices?.Length > 0)
            {
                DeviceAddress = connectedDevices[0];
            }
            return DeviceAddress;
        }

        public bool Connect(string deviceLocation=null)
        {
            // Calling Connect while connecting, connected, running, paused or stopped returns true
            // and does nothing. Only the Disconnected, Disconnecting and Error states proceed.
            if (_status != DeviceStates.Disconnected && _status != DeviceStates.Disconnecting && _status != DeviceStates.Error)
            {
                return true;
            }

            if (deviceLocation != null)
            {
                DeviceAddress = deviceLocation;
            }

            // When leaving Error or Disconnecting, listeners are told Disconnected before
            // Connecting.
            Status = DeviceStates.Disconnected;

            // Only the serial branch uses the uppercased form; the IP check uses the original
            // string. A null address yields null here and reaches the false return.
            var serialDeviceLocation = DeviceAddress?.ToUpper();

            if (IPAddress.TryParse(DeviceAddress, out _))
            {
                islConnectionSerial?.Dispose();
                
                // The TCP port number is fixed. Any earlier serial port object is disposed first,
                // and the serial branch does the reverse for an earlier TCP port.
                islConnectionTcp = new IslTcpPort(DeviceAddress, 42560);

                islDevice = new Isl.Isl(islConnectionTcp);
                ConnectionType = "Networked";
            }
            else if (!string.IsNullOrEmpty(serialDeviceLocation))
            {
                islConnectionTcp?.Dispose();

                islConnectionSerial = new IslSerialPort(serialDeviceLocation);

                islDevice = new Isl.Isl(islConnectionSerial);
                ConnectionType = "Serial";
            }
            else
            {
                return false;
            }

            Status = DeviceStates.Connecting;

            islDevice.AutoUpdateModel = false;
            // The handlers are attached before Open, so an Opened event raised during Open reaches
            // IslDevice_Opened.
            islDevice.LungDataReceived += IslDevice_LungDataReceived;
            islDevice.Opened += IslDevice_Opened;
            try
            {
                islDevice.Open();
            }
            catch (Exception e)
            {
                // After a failed Open the status is Error and false is returned; the guard above
                // lets a later Connect retry from Error.
                Console.WriteLine($"An exception occurred while connect to a device at {deviceLocation}:\n\n{e.Message}\n\n{e.StackTrace}");
                Status = DeviceStates.Error;
                return false;
            }
            Status = DeviceStates.Connected;

            LocalPipeline.lastLoopTime = 0f;
            return true;
        }
        /// <summary>
        /// Re-applies DataRate to the pipeline once the port reports open. Status becomes Connected
        /// only if a device object is still held.
        /// </summary>
        private void IslDevice_Opened(object sender, EventArgs e)
        {
            if (islDevice != null)
            {
                LocalPipeline.DataRate = DataRate;
                Status = DeviceStates.Connected;
            }
        }
        /// <summary>
        /// Samples received since the last GetBuffer; null means empty. It is replaced or appended
        /// only while bufferSemaphore is held.
        /// </summary>
        private List<LungModelAndData> activeBuffer;
        private void IslDevice_LungDataReceived(object sender, Isl.Isl.LungDataReceivedEventArgs e)
        {

            // After Stop, leftover samples from the old run (nonzero LoopTime) are dropped and the
            // buffer is emptied, so GetBuffer returns nothing from that run. The first sample with
            // LoopTime 0 marks a fresh run: it clears the flag and is kept. Example: after Stop,
            // samples at 5400 and 5402 are discarded and a sample at 0 is buffered.
            if (_isStopClicked)
            {
                if (e.Data.LoopTime != 0.0f)
                {
                    // The static LastLoopTime is updated here only while samples are being
                    // discarded.
                    LastLoopTime = e.Data.LoopTime;
                    bufferSemaphore.Wait();
                    activeBuffer = null;
                    bufferSemaphore.Release();
                    return;
                }
                else
                {
                    _isStopClicked = false;
                    LastLoopTime = 0;
                }
            }

            bufferSemaphore.Wait();
            if (activeBuffer == null)
            {
                activeBuffer = new List<LungModelAndData>();
            }
            // The model is taken from the sender when it is an Isl.Isl, and from the shared iModel
            // otherwise.
            var isl = sender as Isl.Isl;
            var modelAndData = new LungModelAndData() { Model = isl != null ? isl.Model : this.iModel, Data = e.Data };
            activeBuffer.Add(modelAndData);

            bufferSemaphore.Release();
            // Each sample also goes to OnNewLungData and the local pipeline, in arrival order.
            ProcessDataThread(modelAndData);




        }
        /// <summary>
        /// Guards activeBuffer between the receive callback and GetBuffer. SetModel also waits on
        /// it, so that an access already in progress finishes first.
        /// </summary>
        private SemaphoreSlim bufferSemaphore = new SemaphoreSlim(1);


        List<VarsForAnalysis> _varsForAnalysisLiveData;
        List<RawData> _buffer;
        /// <summary>
        /// lastVolume and lastTime carry across GetBuffer calls, so the first flow of a batch is
        /// measured against the last sample of the previous batch.
        /// </summary>
        double lastVolume = 0.0;
        float lastTime = 0.0f;
        /// <summary>
        /// A negative value means not yet captured. It is set from the first converted sample
        /// (clamped to zero), and Stop, Disconnect and Connect do not reset it, so Time keeps
        /// counting from the first sample this instance ever converted.
        /// </summary>
        double offsetTime = -1;
        double LTTEMP = 0.0;
        /// <summary>
        /// Drains the receive buffer and converts each sample. The returned list holds only the
        /// samples since the previous call, and it is empty when none arrived.
        /// </summary>
        public List<RawData> GetBuffer()
        {
            _buffer = new List<RawData>();
            LungModelAndData[] threadBuffer = null;
            // The null check outside the lock is a fast path. The field is read again under the
            // lock with ?. because the receive handler may set it to null in between.
            if (activeBuffer != null)
            {
                bufferSemaphore.Wait();
                threadBuffer = activeBuffer?.ToArray();
                activeBuffer = null;
                bufferSemaphore.Release();
            }
            if (threadBuffer != null)
            {
                foreach (var modelAndData in threadBuffer)
                {
                    LungData data1 = modelAndData.Data;
                    Isl.LungModel model = modelAndData.Model;

                    try
                    {
                        var diffVolume = data1.PistonVolumePrimary + data1.PistonVolumeSecondary - lastVolume;
                        // diffTime subtracts lastTime, which is stored in seconds (LoopTime *
                        // 0.0005), from the current LoopTime converted the same way.
                        var diffTime = data1.LoopTime * 0.0005 - lastTime;

                        if (offsetTime < 0)
                        {
                            offsetTime = Math.Max(data1.LoopTime, 0);
                        }
                        // LoopTime counts 2000 per second, which matches the 0.0005 factor above.
                        // With offset 1000, a LoopTime of 5000 gives a Time of 2.0 s.
                        LTTEMP = (data1.LoopTime - offsetTime) / 2000.0d;

                        const double BAROMETRIC_BASE = 1033.3;
                        // Each sample gets its own fresh one-element list, so RawData records
                        // never share a VarsForAnalysis list.
                        _varsForAnalysisLiveData = new List<VarsForAnalysis>();

                        // CLeft and CRight are 1000 divided by c_s0_a1, while the Compensated
                        // fields carry c_s0_a1 itself; for c_s0_a1 = 50, CLeft is 20 and
                        // CLeftCompensated is 50.
                        _varsForAnalysisLiveData.Add(new VarsForAnalysis
                        {
                            BreathFileNum = data1.BreathCount,
                            Frequency = 2000,
                            RTracheaIn = model.RTracheaIn,
                            RTracheaOut = model.RTracheaOut,
                            RLeftIn = model.RLeftIn,
                            RLeftOut = model.RLeftOut,
                            RRightIn = model.RRightIn,
                            RRightOut = model.RRightOut,
                            CLeft = 1000.0f / model.LeftCompliances.c_s0_a1,
                            CRight = 1000.0f / model.RightCompliances.c_s0_a1,
                            CLeftCompensated = model.LeftCompliances.c_s0_a1,
                            CRightCompensated = model.RightCompliances.c_s0_a1,
                            GasTemp = _currentAnalogData.AmbientTemperature,
                            CylinderTemp = _currentAnalogData.PistonTemperatureSetting,
                            Pbaro = BAROMETRIC_BASE,
                            URC = model.Urc,
                            SamplePeriod = 0.002,
                            SpontaneousBreath = true,
                            LungModel = 1,
                            Rconnector = 0,
                            Rtubing = 0 
                        });

                        // Model volumes are scaled by 1000, and BaseLine stays unscaled as piston
                        // volume minus model volume. Flow example: the piston sum rises from 0.500
                        // to 0.501 while the time goes from 1.0000 to 1.0005 s, so Flow is 0.001 /
                        // 0.0005 × 60 = 120. These are doubles, so a zero diffTime gives infinity
                        // or NaN rather than an exception.
                        _buffer.Add(new RawData
                        {
                            Time = LTTEMP,
                            AirwayPressure = data1.AirwayPressure,
                            BaseLine = data1.PistonVolumePrimary + data1.PistonVolumeSecondary - (data1.ModelVolumeLeft + data1.ModelVolumeRight),
                            BreathFileNumber = data1.BreathCount,
                            Chamber1Pressure = data1.ModelPressureLeft,
                            Chamber2Pressure = data1.ModelPressureRight,
                            Chamber1Volume = data1.ModelVolumeLeft * 1000.0f,
                            Chamber2Volume = data1.ModelVolumeRight * 1000.0f,
                            Flow = diffVolume / diffTime * 60.0f,
                            MusclePressure = data1.SpontBreathPressure,
                            TidalVolume = (data1.ModelVolumeLeft + data1.ModelVolumeRight) * 1000.0f,
                            TotalVolume = (data1.PistonVolumePrimary + data1.PistonVolumeSecondary) * 1000.0f,
                            TrachealPressure = data1.TrachealPressure,
                            VarsForAnalysis = _varsForAnalysisLiveData,
                            ChestCompression = data1.ChestCompression
                        });
                        // These update only after a conversion succeeds. A sample that throws
                        // leaves the previous values in place, so the next flow spans both
                        // samples.
                        lastVolume = data1.PistonVolumePrimary + data1.PistonVolumeSecondary;
                        lastTime = (float)(data1.LoopTime * 0.0005);
                    }
                    catch (Exception ex)
                    {
                        // A failing sample is logged and skipped, and the rest of the batch is
                        // still converted.
                        Console.WriteLine("XERR " + ex.Message);
                    }

                }

            }
            return _buffer;
        }
        /// <summary>
        /// Casts its argument; any type other than LungModelAndData throws InvalidCastException.
        /// </summary>
        void ProcessDataThread(object obj)
        {
            ProcessDataThread((LungModelAndData)obj);
        }

        /// <summary>
        /// The caller does not wait for pipeline processing. OnNewLungData runs first, on the
        /// calling thread, and lies outside the try, so only failures in Process are reported
        /// through SendStatus.
        /// </summary>
        async void ProcessDataThread(LungModelAndData modelAndData)
        {
            OnNewLungData?.Invoke(modelAndData);
            try
            {
                await LocalPipeline.Process(modelAndData.Data, modelAndData.Model);
            }
            catch (Exception ex)
            {
                PipeLine.SendStatus(ex.ToString());
            }
        }

        /// <summary>
        /// Stop runs first, so late samples are dropped. Stop and Close errors never prevent the
        /// final Disconnected state, and the method returns true on every path.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                Stop();
            }
            catch
            {
            }

            Status = DeviceStates.Disconnecting;
            if (islDevice != null)
            {
                try
                {
                    islDevice.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error in Disconnect: {e}");
                }
                // The closed port takes no more models; the next Connect builds a new one.
                islDevice = null;
            }
            Status = DeviceStates.Disconnected;

            return true;
        }
        /// <summary>
        /// Each device call has its own try, so a failure in one does not skip the other. Local
        /// state changes even without a device. The return value is always false, since _simulating
        /// has just been cleared.
        /// </summary>
        public bool Stop()
        {
            if (islDevice != null)
            {
                try
                {
                    islDevice.AutoUpdateModel = false;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error in STOP/AutoUpdateModel: {e}");
                }
                try
                {
                    islDevice.StopSimulation();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error in STOP/StopSimulation: {ex}");
                }
            }

            _simulating = false;
            // Makes the receive handler drop samples until one arrives with LoopTime 0.
            _isStopClicked = true;
            Status = DeviceStates.Stopped;
            return _simulating;
        }
        public static float LastLoopTime = 0.0f;
        public bool Start()
        {
            // Without a prior successful Connect there is no device object, so Start fails
            // immediately.
            if (islDevice == null)
                return false;
            try
            {
                islDevice.AutoUpdateModel = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in Start/AutoUpdateModel: {ex}");
            }

            // The simulation is stopped, the buffer cleared and the model enqueued before
            // starting, so the new run begins from iModel. Errors in preparation are only logged;
            // if StartSimulation throws, false is returned.
            try
            {
                islDevice.StopSimulation();
                islDevice.SetDataRateDivider(DataRate);
                islDevice.ClearModelBuffer();

                if (iModel == null)
                {
                    iModel = Isl.LungModel.AdultNormal();
                }

                islDevice.EnqueueModel(iModel);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in Start/General: {ex}");
            }

            try
            {
                islDevice.StartSimulation();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in Start/Main: {ex}");
                return false;
            }
            // Running is reported only when StartSimulation did not throw. _isStopClicked from an
            // earlier Stop stays set until the device delivers a LoopTime of 0.
            Status = DeviceStates.Running;
            _simulating = true;
            return _simulating;
        }

        public static event EventHandler SimStarted;
        public static event EventHandler SimInitialized;
        public static event EventHandler SimStopped;

        private void ModelChanged(object sender, EventArgs e)
        {
        }

        private void ModelQueued(object sender, EventArgs e)
        {

        }



        /// <summary>
        /// Re-applies CurrentModel, for example after its SimplifiedLungModel fields were edited in
        /// place.
        /// </summary>
        public void UpdateLungModel()
        {
            SetLungModel(CurrentModel, true);
        }
        /// <summary>
        /// Copies the simplified values into the static fields, rewrites the shared iModel and
        /// profile, and hands iModel to SetModel. The isUpdate flag is not read.
        /// </summary>
        public void SetLungModel(LungModel lungModel, bool isUpdate = true)
        {
            CurrentModel = lungModel;
            Effort = (float)lungModel.SimplifiedLungModel.Effort;
            RespRate = (float)lungModel.SimplifiedLungModel.RespiratoryRate;
            ResistanceIn = (float)lungModel.SimplifiedLungModel.ResistanceIn;
            ResistanceOut = (float)lungModel.SimplifiedLungModel.ResistanceOut;
            Compliance = (float)lungModel.SimplifiedLungModel.Compliance;
            Console.WriteLine($"Effort {Effort}\nRate {RespRate}\nRIn {ResistanceIn}\nROut {ResistanceOut}\nCompliance {Compliance}");

            iModel.ModelType = LungModelType.LungModelPressure;
            iModel.RTracheaIn = ResistanceIn;
            // With InEqualsOut, the inlet resistance is used for both directions; In 13 and Out 20
            // give 13 and 13.
            iModel.RTracheaOut = lungModel.SimplifiedLungModel.InEqualsOut ? ResistanceIn : ResistanceOut;
            
            iModel.RLeftIn = lungModel.SimplifiedLungModel.RLeftIn;
            iModel.RLeftOut = lungModel.SimplifiedLungModel.RLeftOut;
            iModel.RRightIn = lungModel.SimplifiedLungModel.RRightIn;
            iModel.RRightOut = lungModel.SimplifiedLungModel.RRightOut;

            // The Compliance value is not used here. One compartment uses ComplianceLeft for both
            // sides; Left 25 and Right 30 give 25 and 25.
            if (lungModel.SimplifiedLungModel.OneCompartment)
            {
                iModel.SetCompliances((float)lungModel.SimplifiedLungModel.ComplianceLeft, (float)lungModel.SimplifiedLungModel.ComplianceLeft);
            }
            else
            {
                iModel.SetCompliances((float)lungModel.SimplifiedLungModel.ComplianceLeft, (float)lungModel.SimplifiedLungModel.ComplianceRight);
            }
                       
            prof.InspPressure = (float)lungModel.SimplifiedLungModel.Effort;
            prof.InspRise = lungModel.SimplifiedLungModel.InspRise;
            prof.InspHold = lungModel.SimplifiedLungModel.InspHold;
            prof.InspRelease = lungModel.SimplifiedLungModel.InspRelease;
            prof.ExpRise = lungModel.SimplifiedLungModel.ExpRise;
            prof.ExpHold = lungModel.SimplifiedLungModel.ExpHold;
            prof.ExpPressure = (float)lungModel.SimplifiedLungModel.ExpPressure;
            prof.ExpRelease = lungModel.SimplifiedLungModel.ExpRelease;
            prof.Rate = (float)lungModel.SimplifiedLungModel.RespiratoryRate;
            // PressureProfile is read only after every profile setting above has been applied.
            iModel.EffortProfile = prof.PressureProfile;

            SetModel(iModel);

        }

        public void SetModel(Isl.LungModel model)
        {
            // Waiting and releasing at once lets any holder of the buffer lock finish first. No
            // lock is held while the model is enqueued.
            bufferSemaphore.Wait();
            bufferSemaphore.Release();
            if (islDevice != null)
            {
                Console.WriteLine($"Setting Model - R/{model.RTracheaIn}");
                // Overwrites the model's table with the 36 active values. model.InertanceTable
                // must already exist and hold at least that many elements.
                Array.Copy(ActiveInertanceTable, model.InertanceTable, ActiveInertanceTable.Length);
                islDevice.EnqueueModel(model);
            }
            // The event carries CurrentModel, not the enqueued Isl model, and fires even when no
            // device is open.
            if (CurrentModel != null)
            OnLungModelChanged?.Invoke(this, CurrentModel);

        }
        /// <summary>
        /// Writes only the static fields, using R for both resistances. The values reach a device
        /// through UpdateModelSimple when its arguments are null, or through SetDefaultModel in an
        /// instance constructed later.
        /// </summary>
        public void SetInitialRCERR(float R, float C, float E, float RR)
        {
            ResistanceIn = R;
            ResistanceOut = R;
            Compliance = C;
            Effort = E;
            RespRate = RR;
        }


        public delegate void LungModelChangedEvent(Device device, LungModel model);
        public event LungModelChangedEvent OnLungModelChanged;

        public delegate void NewLungDataEvent(LungModelAndData modelAndData);
        public event NewLungDataEvent OnNewLungData;


        public delegate void DeviceStateChangedEvent(Device device, DeviceStates status);
        public event DeviceStateChangedEvent OnDeviceStateChanged;

        public enum IslType : byte
        {
            ISL3,
            ISL4,
            ASL5000,
        }

        /// <summary>
        /// Static, so these defaults are shared by all instances and read by SetDefaultModel in
        /// each new Device.
        /// </summary>
        private static float ResistanceIn = 13.0f;
        private static float ResistanceOut = 13.0f;
        private static float Compliance = 20.0f;
        private static float Effort = 13.0f;
        private static float EffotExp = 0.0f;
        private static float RespRate = 15.0f;

        public bool IsEmulatedDevice { get; set; }

        /// <summary>
        /// Builds a new model instead of rewriting iModel, because the local variable hides the
        /// field. Null arguments fall back to the static values, and non-null ones replace them.
        /// CurrentModel is not changed.
        /// </summary>
        [Obsolete("Lung Model must be set using SetLungModel method.")]
        public void UpdateModelSimple(float? R, float? C, float? E, float? RR, float? Rout, float? EExp)
        {
            Isl.LungModel iModel = new Isl.LungModel();
            iModel.ModelType = LungModelType.LungModelPressure;
            if (R != null)
            {
                // When R is given and Rout is null, RTracheaOut comes from the else branch below,
                // which now reads R; R = 10 with Rout null gives 10 and 10.
                iModel.RTracheaIn = R.Value;
                ResistanceIn = R.Value;
                ResistanceOut = R.Value;
            }
            else
            {
                iModel.RTracheaIn = ResistanceIn;
                iModel.RTracheaOut = ResistanceIn;
            }
            if (Rout != null)
            {
                iModel.RTracheaOut = Rout.Value;
                ResistanceOut = Rout.Value;
            }
            else
            {
                iModel.RTracheaOut = ResistanceOut;
            }
            if (C != null)
            {
                // Total compliance is split evenly between the sides; C = 20 gives 10 and 10,
                // whereas SetLungModel passes the side values unsplit.
                iModel.SetCompliances(C.Value / 2, C.Value / 2);
                Compliance = C.Value;
            }
            else
            {
                iModel.SetCompliances(Compliance / 2, Compliance / 2);
            }

            if (E != null)
            {
                Effort = E.Value;
            }
            if (EExp != null)
            {
                EffotExp = EExp.Value;
            }
            if (RR != null)
            {
                RespRate = RR.Value;
            }



            // The profile shape here is fixed (rise 30, release 20), unlike the 26 and 24 that
            // SetDefaultModel feeds through SetLungModel.
            BreathProfileGenerator profile = new BreathProfileGenerator()
            {
                InspPressure = Effort,
                InspRise = 30,
                InspHold = 0,
                InspRelease = 20,
                Rate = RespRate,
                ExpRise = 0,
                ExpHold = 0,
                ExpPressure = EffotExp,
                ExpRelease = 0,
                Pause = 0
            };
            iModel.EffortProfile = profile.PressureProfile;
            // The new model is enqueued only while a device is open. The iModel field is
            // unchanged, so a later Start enqueues iModel rather than this model.
            SetModel(iModel);
        }
    }
}

/*
 * Drives a single simulator device through a static State machine. The constructor picks the
 * target Device from the INI configuration, ConnectASL and DisconnectASL open and close the shared
 * localDevice, StartSim or StartScenario start a run, and PauseSim, ResumeSim, ResumeScenario and
 * StopSim move it on from there. Broadcast state changes go out through BroadcastASLStateChange as
 * a SendASLState hub call on the static OnDataReceived event, and SetStandalone, SetIdent and
 * SetIP rewrite the INI file and announce the re-derived Device the same way. Connect, disconnect,
 * start, stop and firmware update share one non-reentrant SemaphoreSlim, so a method that calls
 * another of them releases it first and waits for it again afterwards, while pause and resume
 * change State without taking it.
 */
using ASLFileHandler;
using Handlers;

using System;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Devices;
using AltaLor.AslLocator;
using AltaLor.Isl;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;

namespace AltaLor.SDK.FunctionClasses;
/// <summary>
/// State, Mode, Device, localDevice and the events are static while the lock is per instance, so
/// two instances would share one device and one state but would not exclude each other.
/// </summary>
public class ASLControl
{
    private readonly ILogger _logger;
    /// <summary>
    /// Holds "Standalone", an ident, the configured IP string or the serial port value, as chosen
    /// by the constructor or GetDevice; it stays "default" if neither assigns it.
    /// </summary>
    public static string Device { get; set; } = "default";        // The selected device to connect to
    /// <summary>
    /// Set by ConnectASL to "Integrated", "Serial on ..." or "Emulator" depending on how the target
    /// was chosen.
    /// </summary>
    public static string DeviceIdentifier { get; set; } = "Unknown";
    private INIConfigHandler _iniHandler;
    private VR3ConfigHandler vr3ConfigHandler;
    /// <summary>
    /// The one device object that every instance connects, starts, stops and disconnects; it is
    /// built with a null first argument and "COM2" as the second.
    /// </summary>
    public static Device localDevice = new Device(null, "COM2");
    /// <summary>
    /// ResetValues clears this and pausedExpEffort to empty strings, not back to null.
    /// </summary>
    private static string? pausedEffort = null;
    private static string? pausedExpEffort = null;

    private static bool RUNNING = false;
    private static Mutex mutex = new Mutex();
    private static bool EXIT_REQUEST = false;

    /// <summary>
    /// Replaced by the device's iModel each time StartSimulation runs.
    /// </summary>
    private static LungModel pmodel = LungModel.AdultNormal();
    /// <summary>
    /// Static, so an address found by FindIpAddressByMacAddress on any instance becomes the target
    /// of the next ConnectASL; a loopback address is treated as a serial connection there.
    /// </summary>
    private static IPAddress? _deviceIPaddress = null;
    /// <summary>
    /// Capacity one and not reentrant: a holder that awaits ConnectASL, DisconnectASL or StopSim
    /// must release it first, as StartSim, DisconnectASL and UpdateFirmware do, or it would wait on
    /// itself.
    /// </summary>
    private readonly SemaphoreSlim _aslControlLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Used to request UI refreshes, clear storage on stop and send the virtual ventilator
    /// disconnect message.
    /// </summary>
    private readonly PeripheralHandler _peripheralControl;
    static string settingsFile;
    static string wizardExec;
    
    
    /// <summary>
    /// Used only by FindIpAddressByMacAddress.
    /// </summary>
    private IAslLocatorMain _aslLocator;
    /// <summary>
    /// Broadcast as its enum member name, so renaming a member changes what listeners receive.
    /// </summary>
    public static AslStateEnum State { get; set; }
    /// <summary>
    /// StartSim sets LungModel and StartScenario sets Scenario; ResumeSim acts only in LungModel
    /// and ResumeScenario only in Scenario, so a run must be resumed by the method matching how it
    /// was started.
    /// </summary>
    public enum AslRunMode : int
    {
        LungModel,
        Scenario,
        PhysMod,
        MONITOR,
        INSTRUCTOR,
        INIT,
        UNKNOWN,
        Standalone,
        Playback
    }
    /// <summary>
    /// A lung-model run goes UNCONNECTED, CONNECTING, CONNECTED, INITIALIZESIMULATION, SIMULATING
    /// (set by StartSimulation), SIMULATIONSTARTED, then SIMULATING again; from there PAUSED or
    /// STOPSIMULATION follow, DISCONNECTING returns to UNCONNECTED, WAITING marks a firmware update
    /// and ERROR a failed disconnect.
    /// </summary>
    public enum AslStateEnum : byte
    {
        UNCONNECTED,
        CONNECTING,
        CONNECTED,
        INITIALIZESIMULATION,
        SIMULATIONSTARTED,
        SIMULATING,
        PAUSED,
        STOPSIMULATION,
        DISCONNECTING,
        WAITING,
        ERROR
    }
    public static AslRunMode Mode { get; set; }
    /// <summary>
    /// Set when a start is refused or a firmware update fails; within this class only the
    /// constructor resets it to empty, so a later success leaves an older message in place.
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// All these events are raised with a null sender and EventArgs.Empty.
    /// </summary>
    public static event EventHandler SimPaused;
    public static event EventHandler SimStarted;
    public static event EventHandler SimInitialized;
    public static event EventHandler SimResumed;
    public static event EventHandler SimStopped;
    /// <summary>
    /// Each invocation carries a hub call: MethodName names the PeripheralHandler method to call
    /// and Data its payload (a state name, a device string or a message).
    /// </summary>
    public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
    
    
    public ASLControl(PeripheralHandler peripheralControl)
    {
        _peripheralControl = peripheralControl;
        // The INI file is looked up in the directory of the executing assembly, not in the
        // process's current directory.
        _iniHandler = new INIConfigHandler(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        _iniHandler.MakeFromFile();
        ErrorMessage = "";

        // A standalone flag of "1" wins; otherwise serial port "9" or "0" means a network device,
        // named by Ident if the handler has one, else by the INI IP string. Any other port leaves
        // Device at its previous static value here, unlike GetDevice, which uses the port.
        if (_iniHandler.Modules["(_ini_computer)"].Variables["global_stand_alone_flag"].Value == "1")
        {
            Device = "Standalone";
        }
        else if (_iniHandler.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value == "9" ||
                 _iniHandler.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value == "0")
        {
            if (_iniHandler.Ident != null)
            {
                Device = _iniHandler.Ident;
            }
            else
            {
                Device = _iniHandler.Modules["(_ini_asl5000)"].Variables["asl_ipaddr_str"].Value;
            }
        }
        
        // State is static, so constructing a new instance resets it to UNCONNECTED even if another
        // instance had connected.
        State = AslStateEnum.UNCONNECTED;
        vr3ConfigHandler = new VR3ConfigHandler();
        try
        {
            // Makes relative paths resolve in the assembly directory, including EMULATE.ISL in
            // ConnectASL and log.txt in GetVersionInfo; any failure here is swallowed and the
            // constructor goes on.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
 
            var firmwarePath = @"Firmwares\Current";
            var runtimePath = AppDomain.CurrentDomain.BaseDirectory;
        }
        catch (Exception)
        {
        }
        _aslLocator = new AslLocatorMain();
    }

    /// <summary>
    /// Connects to the selected device
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ConnectASL(bool ignoreFirmwareMismatch)
    {
        // The lock is held for the whole attempt and released on each of the three exits (success,
        // failure, exception).
        await _aslControlLock.WaitAsync();
        
        string? deviceString = null;
        // A located non-loopback address becomes the connect target; a loopback address leaves
        // deviceString null and marks the link as serial. With no located address, deviceString
        // stays null and DeviceIdentifier keeps its old value.
        if (_deviceIPaddress != null)
        {
            if (_deviceIPaddress.ToString() != "127.0.0.1")
            {
                deviceString = _deviceIPaddress.ToString();
                DeviceIdentifier = "Integrated";
            }
            else
            {
                DeviceIdentifier = $"Serial on {deviceString ?? "NONE"}";
            }
        }
        
        // Checked after the address logic, so the emulator file overrides any located address: its
        // text is the port to use, or "COM2" when the file is empty.
        if (File.Exists("EMULATE.ISL"))
        {
            deviceString = "COM2";          // this is a test system using com ports
            string newport = File.ReadAllText("EMULATE.ISL");
            if (!String.IsNullOrEmpty(newport))
            {
                deviceString = newport;
            }
            DeviceIdentifier = "Emulator";
        }

        // CONNECTING is broadcast before Connect so listeners see the attempt begin; Connect's
        // result then decides between CONNECTED and UNCONNECTED.
        State = AslStateEnum.CONNECTING;
        await BroadcastASLStateChange();

        bool result = false;
        try
        {
            result = localDevice.Connect(deviceString);
            
            if (result)
            {
                State = AslStateEnum.CONNECTED;
                await BroadcastASLStateChange();
            }
            else
            {
                State = AslStateEnum.UNCONNECTED;
                await BroadcastASLStateChange();
            }
        }
        catch (Exception)
        {
            // An exception from Connect is reported as a plain failure: State returns to
            // UNCONNECTED and false is returned.
            State = AslStateEnum.UNCONNECTED;
            BroadcastASLStateChange();
            _aslControlLock.Release();
            return false;
        }

        _aslControlLock.Release();
        return result;
    }

    /// <summary>
    /// Disconnects from the currently connected device
    /// </summary>
    /// <returns></returns>
    public async Task<bool> DisconnectASL()
    {
        await _aslControlLock.WaitAsync();
        // States with nothing to disconnect return true at once; a running or paused run is
        // stopped first through StopSim, which takes the lock itself. Other states, such as
        // CONNECTED or STOPSIMULATION, go straight to the device disconnect.
        switch (State)
        {
            case AslStateEnum.UNCONNECTED or AslStateEnum.DISCONNECTING:
                _aslControlLock.Release();
                return true;
            case AslStateEnum.INITIALIZESIMULATION or AslStateEnum.SIMULATING or AslStateEnum.PAUSED:
                _aslControlLock.Release();
                // StopSim only acts on PAUSED or SIMULATING, so from INITIALIZESIMULATION it
                // returns without stopping the device.
                await StopSim();
                await _aslControlLock.WaitAsync();
                break;
        }
        try
        {
            State = AslStateEnum.DISCONNECTING;
            await BroadcastASLStateChange();
            // A refused disconnect leaves State at ERROR, which later starts handle through their
            // default branch.
            if (!localDevice.Disconnect())
            {
                State = AslStateEnum.ERROR;
                await BroadcastASLStateChange();
                _aslControlLock.Release();
                return false;
            }

            // Thread.Sleep blocks the calling thread for 4 s while the lock is still held, before
            // UNCONNECTED is reported.
            Thread.Sleep(4000);
            State = AslStateEnum.UNCONNECTED;
            await BroadcastASLStateChange();
            _aslControlLock.Release();
            return true;
        }
        catch (Exception e)
        {
            _aslControlLock.Release();
            return false;
        }
    }

    public async Task<bool> StartSim()
    {
        await _aslControlLock.WaitAsync();
        
        // From UNCONNECTED the lock is released for ConnectASL, which takes it itself, and retaken
        // only if the connect succeeded; a failed connect returns false without holding it.
        switch (State)
        {
            case AslStateEnum.UNCONNECTED:
            {
                _aslControlLock.Release();
                var connected = await ConnectASL(false);
                if (connected) await _aslControlLock.WaitAsync();
                else return false;
                break;
            }
            case AslStateEnum.SIMULATING or AslStateEnum.PAUSED: // User should stop simulation if he wants to start again.
                ErrorMessage = "Simulation is already running or paused. Stop simulation to start again.";
                _aslControlLock.Release();
                return false;
            case AslStateEnum.CONNECTED:
                break;
            // Any other state (a stopped run among them) starts like CONNECTED, holding the lock
            // that the end of the start releases.
            default:
                break;
        }
        
        try
        {
            // Mode is set and SimInitialized raised before the device start, so both happen even
            // if the start then fails.
            Mode = AslRunMode.LungModel;
            SimInitialized?.Invoke(null, EventArgs.Empty);
            State = AslStateEnum.INITIALIZESIMULATION;
            
            // INITIALIZESIMULATION is set but not broadcast; this 500 ms blocking pause passes
            // before the device start.
            Thread.Sleep(500);
            // StartSimulation sets State to SIMULATING before the device start, so on failure
            // State goes back to CONNECTED and the lock is released.
            if (!StartSimulation())
            {
                RUNNING = false;
                State = AslStateEnum.CONNECTED;
                _aslControlLock.Release();
                return false;
            }
        }
        catch (ArgumentException e)
        {
            Console.WriteLine(e.ToString());
            State = AslStateEnum.CONNECTED;
            _aslControlLock.Release();
            return false;
        }
        Thread.Sleep(50);
        // Listeners get SIMULATIONSTARTED and then SIMULATING, each as its own broadcast, with
        // SimStarted raised between them.
        State = AslStateEnum.SIMULATIONSTARTED;
        // A UI refresh is requested only when an earlier run left either flag set; the flags set
        // just below make every later start request one.
        if (PeripheralHelper.IsSimulationStopped ||
            PeripheralHelper.IsSimulationAccessed)
        {
            PeripheralHelper.IsSimulationStopped = false;
            await _peripheralControl.SendRefreshUIRequest();
        }

        PeripheralHelper.IsSimulationAccessed = true;
        PeripheralHelper.IsSimulationStoppedStatusUI = true;
        await BroadcastASLStateChange();
        SimStarted?.Invoke(null, EventArgs.Empty);
        // The device now runs: SIMULATING is the state that pause, stop and the VR3 upload act on.
        State = AslStateEnum.SIMULATING;
        await BroadcastASLStateChange();
        _aslControlLock.Release();
        return true;
    }

    /// <summary>
    /// Clears the two stored paused effort strings to empty.
    /// </summary>
    private static void ResetValues()
    {
        pausedEffort = "";
        pausedExpEffort = "";
    }
    /// <summary>
    /// Takes no lock of its own; both start methods call it while holding _aslControlLock.
    /// </summary>
    public static bool StartSimulation()
    {
        pmodel = localDevice.iModel;
        State = AslStateEnum.SIMULATING;
        
        var started = localDevice.Start();
        return started;
    }

    /// <summary>
    /// Follows StartSim step for step, except that Mode becomes Scenario, so only ResumeScenario
    /// can resume this run.
    /// </summary>
    public async Task<bool> StartScenario()
    {
        await _aslControlLock.WaitAsync();
        switch (State)
        {
            case AslStateEnum.UNCONNECTED:
            {
                _aslControlLock.Release();
                var connected = await ConnectASL(false);
                if(connected) await _aslControlLock.WaitAsync();
                else return false;
                break;
            }
            case AslStateEnum.SIMULATING or AslStateEnum.PAUSED: // User should stop simulation if he wants to start again.
                ErrorMessage = "Simulation is already running or paused. Stop simulation to start again.";
                _aslControlLock.Release();
                return false;
            case AslStateEnum.CONNECTED:
                break;
            // Any other state (a stopped run among them) starts like CONNECTED, holding the lock
            // that the end of the start releases.
            default:
                break;
        }
        try
        {
            // Mode is set before the device start, so a failed start still leaves Mode at
            // Scenario.
            Mode = AslRunMode.Scenario;
            SimInitialized?.Invoke(null, EventArgs.Empty);
            State = AslStateEnum.INITIALIZESIMULATION;
            ushort success = 0;
            Thread.Sleep(500);
            if (!StartSimulation())
            {
                RUNNING = false;
                State = AslStateEnum.CONNECTED;
                _aslControlLock.Release();
                return false;
            }
        }
        catch (ArgumentException e)
        {
            Console.WriteLine(e.ToString());
            State = AslStateEnum.CONNECTED;
            _aslControlLock.Release();
            return false;
        }
        Thread.Sleep(50);
        State = AslStateEnum.SIMULATIONSTARTED;
        if (PeripheralHelper.IsSimulationStopped ||
            PeripheralHelper.IsSimulationAccessed)
        {
            PeripheralHelper.IsSimulationStopped = false;
            await _peripheralControl.SendRefreshUIRequest();
        }

        PeripheralHelper.IsSimulationAccessed = true;
        PeripheralHelper.IsSimulationStoppedStatusUI = true;
        await BroadcastASLStateChange();
        SimStarted?.Invoke(null, EventArgs.Empty);
        // The device now runs: SIMULATING is the state that pause, stop and the VR3 upload act on.
        State = AslStateEnum.SIMULATING;
        await BroadcastASLStateChange();
        _aslControlLock.Release();
        return true;
    }

    /// <summary>
    /// Changes only State, the peripheral flags and the event; no device call is made here and the
    /// lock is not taken. Any state but SIMULATING returns false.
    /// </summary>
    public async Task<bool> PauseSim()
    {
        // PAUSED is broadcast before SimPaused is raised.
        if (State == AslStateEnum.SIMULATING) // Pause
        {
            State = AslStateEnum.PAUSED;
            PeripheralHelper.IsSimulationStopped = false;
            PeripheralHelper.IsSimulationStoppedStatusUI = false;
            await BroadcastASLStateChange();
            SimPaused?.Invoke(null, EventArgs.Empty);
            return true;
        }
        return false;
    }

    public async Task<bool> ResumeSim()
    {
        // Needs both LungModel mode and PAUSED. For example, a paused scenario makes this return
        // false, while ResumeScenario returns true.
        if (Mode == AslRunMode.LungModel)
        {
            if (State == AslStateEnum.PAUSED) // Resume
            {
                State = AslStateEnum.SIMULATING;
                PeripheralHelper.IsSimulationStopped = false;
                PeripheralHelper.IsSimulationStoppedStatusUI = false;
                // Unlike PauseSim, the event is raised here before the state broadcast.
                SimResumed?.Invoke(null, EventArgs.Empty);
                await BroadcastASLStateChange();
                return true;
            }
            return false;
        }
        return false;
    }

    public async Task<bool> ResumeScenario()
    {
        // The mirror of ResumeSim: it needs Scenario mode and PAUSED, otherwise it returns false.
        if (Mode == AslRunMode.Scenario)
        {
            if (State == AslStateEnum.PAUSED) // Resume
            {
                State = AslStateEnum.SIMULATING;
                PeripheralHelper.IsSimulationStopped = false;
                PeripheralHelper.IsSimulationStoppedStatusUI = false;
                SimResumed?.Invoke(null, EventArgs.Empty);
                await BroadcastASLStateChange();
                return true;
            }
            return false;
        }
        return false;
    }

    public async Task<bool> StopSim()
    {
        // Cleared on every call, even when nothing is running.
        PeripheralHelper.IsLearnerTriggeredSim = false;
        // Outside PAUSED and SIMULATING it returns true without touching the device, so repeated
        // stops are harmless.
        if ((State == AslStateEnum.PAUSED) || (State == AslStateEnum.SIMULATING)) // Stop
        {
            // The storage clear request goes out before the lock is taken, so it runs even if the
            // lock is then held elsewhere for a long time.
            await _peripheralControl.SendStorageClearRequest(true);
            await _aslControlLock.WaitAsync();
            try
            {
                // STOPSIMULATION stays the state after the stop; nothing here moves it back to
                // CONNECTED, and later starts pass through their default branch.
                State = AslStateEnum.STOPSIMULATION;
                await BroadcastASLStateChange();
                ushort success = 0;
                localDevice.Stop();

                SimStopped?.Invoke(null, EventArgs.Empty);
                _aslControlLock.Release();
                // The flags are set only after SimStopped has been raised and the lock released;
                // the next start reads IsSimulationStopped to decide on a UI refresh.
                PeripheralHelper.IsSimulationStopped = true;
                PeripheralHelper.IsSimulationStoppedStatusUI = true;
                return true;
            }
            catch (ArgumentException)
            {
                _aslControlLock.Release();
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Writes the standalone flag, saves the file and re-derives Device from disk. The return value
    /// is whether the reread configuration really yields "Standalone", and the SendASLDevice notice
    /// is sent either way.
    /// </summary>
    public async Task<bool> SetStandalone()
    {
        _iniHandler.Modules["(_ini_computer)"].Variables["global_stand_alone_flag"].Value = "1";
        _iniHandler.WriteFull();
        GetDevice();
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = Device,
            CallType = "HubCall",
            MethodName = nameof(PeripheralHandler.SendASLDevice)
        });
        if (Device == "Standalone")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the standalone flag, saves and then sets Ident in memory before GetDevice rereads.
    /// Device equals ID only when the reread configuration has serial port "9" or "0" and ends up
    /// with that Ident.
    /// </summary>
    public async Task<bool> SetIdent(string ID)
    {
        _iniHandler.Modules["(_ini_computer)"].Variables["global_stand_alone_flag"].Value = "0";
        _iniHandler.WriteFull();

        _iniHandler.Ident = ID;
        GetDevice();
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = Device,
            CallType = "HubCall",
            MethodName = nameof(PeripheralHandler.SendASLDevice)
        });
        if (Device == ID)
        {
            // A device change drops a connected virtual ventilator: the flag is cleared, the
            // disconnect message sent, and a device-changed notice raised as a hub call.
            if (PeripheralHelper.VentMonitorConnected)
            {
                PeripheralHelper.VentMonitorConnected = false;
                await _peripheralControl.SendDisconnectMessageVV("Virtual Ventilator Disconnected!");
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
                {
                    Data = "Virtual Ventilator has been disconnected as device changed",
                    CallType = "HubCall",
                    MethodName = nameof(PeripheralHandler.SendDeviceChangedMessage)
                });
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Clearing Ident makes GetDevice fall through to the INI IP string when the serial port is "9"
    /// or "0". With port "3", for example, Device becomes "3", which differs from IP, so false is
    /// returned although the file was saved.
    /// </summary>
    public async Task<bool> SetIP(string IP)
    {
        _iniHandler.Modules["(_ini_computer)"].Variables["global_stand_alone_flag"].Value = "0";
        _iniHandler.Modules["(_ini_asl5000)"].Variables["asl_ipaddr_str"].Value = IP;
        _iniHandler.WriteFull();

        _iniHandler.Ident = null;
        GetDevice();
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = Device,
            CallType = "HubCall",
            MethodName = nameof(PeripheralHandler.SendASLDevice)
        });
        if (Device == IP)
        {
            if (PeripheralHelper.VentMonitorConnected)
            {
                PeripheralHelper.VentMonitorConnected = false;
                await _peripheralControl.SendDisconnectMessageVV("Virtual Ventilator Disconnected!");
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
                {
                    Data = "Virtual Ventilator has been disconnected as device changed",
                    CallType = "HubCall",
                    MethodName = nameof(PeripheralHandler.SendDeviceChangedMessage)
                });
            }

            return true;
        }

        return false;
    }
    
    public async Task<bool> UpdateFirmware()
    {
        // The lock is taken before an 8 s blocking sleep, so every other locking method waits at
        // least that long.
        await _aslControlLock.WaitAsync();
        Thread.Sleep(8000);
        bool FirmwareUpdated = false;
        if (State != AslStateEnum.UNCONNECTED)
        {
            // WAITING is broadcast while the device is disconnected; then the thread blocks 10 s
            // before CONNECTING is broadcast.
            State = AslStateEnum.WAITING;
            BroadcastASLStateChange();
            // DisconnectASL takes the same lock, so it is released around the call.
            _aslControlLock.Release();
            await DisconnectASL();
            await _aslControlLock.WaitAsync();
            Console.WriteLine("PeltaBex", "Waiting for ASL to reboot to update firmware");
            Thread.Sleep(10000);
            State = AslStateEnum.CONNECTING;
            BroadcastASLStateChange();
        }
        try
        {
            ushort success = 0;

            if (success == 2)
            {
                success = 0;
                Console.WriteLine("Firmware mismatch between the PC and ASL");
                Console.WriteLine(
                    "The Lung Simulator firmware in your ASL 5000 appears to be of\n a different version than the software on your host computer.");
                string[] versionInfo = new string[4];
                versionInfo = GetVersionInfo();
                // Splitting the PC line "Rev 3.2.2 at 8:39 AM on 1Aug2019" on whitespace gives
                // "3.2.2" at index 1, which is compared with the device's version number.
                string PCdllRev = versionInfo[0].Split(null)[1];

                bool DowngradeNeeded;
                DowngradeNeeded = CheckIfDowngrade(PCdllRev, versionInfo[1]);
                if (DowngradeNeeded == false)
                {
                    Console.WriteLine("Uploading firmware " + versionInfo[0] + " to ASL");
                    do
                    {
                        Task<int> t = Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            return 1;
                        });
                        t.Wait();
                    }
                    while (success == 0);

                    if (success == 2) //2 = success, any more/less means a failure.
                    {
                        FirmwareUpdated = true;
                    }
                }
                else
                {
                    // A device running newer firmware than the PC copy cancels the update, with
                    // the lock released before returning.
                    ErrorMessage = "The firmware version in the ASL is more recent than the version\n that would be installed with this upgrade.\n A \"downgrade\" is not supported.Upgrade attempt will be canceled.";
                    _aslControlLock.Release();
                    return false;
                }
            }

            // FirmwareUpdated false sets "Firmware not updated!" and returns false; true ends at
            // UNCONNECTED so a fresh connect is needed afterwards.
            if (FirmwareUpdated == true)
            {
                Console.WriteLine("PeltaBex", "Disconnecting from the ASL due to firmware upgrade.");

                success = 0;
                do
                {
                }
                while (success == 0);
                Thread.Sleep(4000);

                State = AslStateEnum.UNCONNECTED;
                await BroadcastASLStateChange();
                Console.WriteLine("ASL Disconnected.");
                _aslControlLock.Release();
                return true;
            }
            else
            {
                ErrorMessage = "Firmware not updated!";
                _aslControlLock.Release();
                return false;
            }


        }
        catch (ArgumentException e)
        {
            // Only ArgumentException is handled: State becomes UNCONNECTED and the lock is
            // released.
            Console.WriteLine("Error during connection attempt with the ASL 5000 to update firmware: " + e.Message);
            ErrorMessage = "Error during connection attempt with the ASL 5000 to update firmware";
            State = AslStateEnum.UNCONNECTED;
            BroadcastASLStateChange();
            _aslControlLock.Release();
            return false;
        }
    }


    /// <summary>
    /// Returns four strings: [0] the whole PC revision line, [1] the device version number, [2] its
    /// time and [3] its date. A slot whose pattern is not found gets an "Unable to get ..."
    /// message, so no slot is null.
    /// </summary>
    private static string[] GetVersionInfo()
    {
        // Expected string: Rev 3.2.2 at 8:39 AM on 1Aug2019
        //then  Embedded Version = "Rev 3.3.8"
        //then  Embedded Version_time = "11:25 PM"
        //then  Embedded Version_date = "24Sep2019"
        string[] ASL = new string[4];
        string fileContents = "";
        try
        {
            // log.txt is read from the current directory, which the constructor points at the
            // assembly directory; a read error propagates to the caller.
            using(StreamReader sr = new StreamReader("log.txt"))
            {
               fileContents = sr.ReadToEnd();
            }
        }
        catch(Exception e)
        {
            throw e;
        }
        
        Regex firmwareMatchExe = new Regex(@"Rev +[0-9]+\.[0-9]+\.[0-9]+ +at +[0-9]+:[0-9]+ +[A-z]+ +on +[0-9]+[A-z]+[0-9]+");
        Match m = firmwareMatchExe.Match(fileContents);
        if(m.Success)          
        {
            ASL[0] = m.Value;
        }
        else
        {
            ASL[0] = "Unable to get PC firmware version";
        }

        // Given the line Embedded Version = "Rev 3.3.8", the named group captures "3.3.8" without
        // the "Rev" prefix.
        Regex ASLVerMatch = new Regex(@"Embedded Version += +""Rev +(?<ASLVersion>[0-9]+\.[0-9]+\.[0-9]+)""");
        m = ASLVerMatch.Match(fileContents);
        if(m.Success)
        {
            ASL[1] = m.Groups["ASLVersion"].Value;
        }
        else
        {
            ASL[1] = "Unable to get ASL firmware version";
        }

        Regex ASLTimeMatch = new Regex(@"Embedded Version_time += +""(?<ASLTime>[0-9]+:[0-9]+ +[A-z]+)""");
        m = ASLTimeMatch.Match(fileContents);
        if (m.Success)
        {
            ASL[2] = m.Groups["ASLTime"].Value;
        }
        else
        {
            ASL[2] = "Unable to get ASL firmware version time";
        }

        Regex ASLDateMatch = new Regex(@"Embedded Version_date += +""(?<ASLDate>[0-9]+[A-z]+[0-9]+)""");
        m = ASLDateMatch.Match(fileContents);
        if (m.Success)
        {
            ASL[3] = m.Groups["ASLDate"].Value;
        }
        else
        {
            ASL[3] = "Unable to get ASL firmware version date";
        }

        return ASL;
    }
    
    /// <summary>
    /// Compares the two versions part by part, major first, and returns true when the device
    /// version is higher. For example, PC "3.2.2" against device "3.3.8" is equal at part 0, then 3
    /// &gt; 2 at part 1 sets downgrade and breaks, giving true; against "3.1.9", PC 2 &gt; 1 breaks
    /// with false; equal versions give false.
    /// </summary>
    private static bool CheckIfDowngrade(string PCVer, string ASLVer)
    {
        bool downgrade = false; //don't allow downgrades if true
        string[] versionArrayPC, versionArrayASL;
        int CheckPCversion = 0;
        int CheckASLversion = 0;


        versionArrayPC = PCVer.Split('.');
        versionArrayASL = ASLVer.Split('.');

        for(int i = 0; i < 3; i++)
        {
            try
            {
                // A part that fails to parse leaves that number, and any not yet parsed after it
                // in this step, at its previous value (0 before the first part).
                CheckPCversion = int.Parse(versionArrayPC[i]);
                CheckASLversion = int.Parse(versionArrayASL[i]);
            }
            catch(FormatException fe)
            {
                Console.WriteLine("PeltaBex", "Unable to parse version info " + fe.Message);
            }

            if(CheckASLversion > CheckPCversion)
            {
                downgrade = true;
            }

            // Before the last part, the loop stops at the first difference in either direction; on
            // the last part it stops whatever the result.
            if(i == 2)//if this is the last check
            {
                if (CheckPCversion <= CheckASLversion || downgrade)
                {
                    break;
                }
            }
            else
            {
                if (CheckPCversion > CheckASLversion || downgrade)
                {
                    break;

                }
            }
        }
        return downgrade;
    }
    
    /// <summary>
    /// Reads the configuration and assigns the Device property
    /// </summary>
    private void GetDevice()
    {
        _iniHandler.MakeFromFile();
        _iniHandler.ReadIdentFile();

        if (_iniHandler.Modules["(_ini_computer)"].Variables["global_stand_alone_flag"].Value == "1")
        {
            Device = "Standalone";
        }
        else if (_iniHandler.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value == "9" ||
                 _iniHandler.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value == "0")
        {
            if (_iniHandler.Ident != null)
            {
                Device = _iniHandler.Ident;
            }
            else
            {
                Device = _iniHandler.Modules["(_ini_asl5000)"].Variables["asl_ipaddr_str"].Value;
            }
        }
        else
        {
            Device = _iniHandler.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value;
        }
    }

    /// <summary>
    /// Retrieves new data from the ASL.
    /// </summary>
    /// <param name="NewValues"></param>
    private double[,] GetData(int NewValues)
    {
        // 112 bytes per new value is one sample of 14 doubles of 8 bytes each.
        IntPtr DataBuffer = Marshal.AllocHGlobal(112 * NewValues); // Fixed size for driver
        short length = 0;
        if (length <= 0)
        {
            throw new ArgumentException("PeltaBex: Could not get new Data!");
        }

        double[,] TmpArray = new double[length, 14];
        byte[] ByteArray = new byte[length * 14 * sizeof(double)];

        Marshal.Copy(DataBuffer, ByteArray, 0, ByteArray.Length);

        int cur_data_idx = 112;
        int arrayX = 0;
        int arrayY = 0;
        int idx = 0;
        // Doubles are laid out row-major, 14 per row: byte offset 120 is idx 15, which lands in
        // row 1, column 1.
        for (long i = 0; i < ByteArray.Length; i += 8)
        {
            try
            {
                arrayX = idx / 14;
                arrayY = idx % 14;
                TmpArray[arrayX, arrayY] = BitConverter.ToDouble(ByteArray, (int)i);
                idx++;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        Marshal.FreeHGlobal(DataBuffer);
        return TmpArray;
    }

    private bool HandleRawData(ushort NewValues, double[,] DataArray)
    {
        Console.WriteLine("HANDLE LENGTH: " + DataArray.Length.ToString() + " ");
        string tmp = "";
        return true;
    }

    private double[,] GetAnalogData()
    {
        double[,] TmpArray = new double[7, 1];
        short length = 0;
        if (length <= 0)
        {
            throw new ArgumentException("PeltaBex: Could not get new Data!");
        }

        return TmpArray;
    }

    /// <summary>
    /// Broadcasts a change in the machine's state
    /// </summary>
    public async Task BroadcastASLStateChange()
    {
        // The method has no await, so it runs to completion synchronously and the event has been
        // raised even when a caller does not await the returned task.
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = State.ToString(),
            CallType = "HubCall",
            MethodName = nameof(PeripheralHandler.SendASLState)
        });
    }
    public async Task<IPAddress?> FindIpAddressByMacAddress(string macString)
    {
        // The located address is stored statically for the next ConnectASL; a null result clears
        // any address found earlier.
        _deviceIPaddress = await _aslLocator.FindIpAddressByMacAddress(macString);
        
        return _deviceIPaddress;
    }


    /// <summary>
    /// All four arguments must be non-null: a null one throws InvalidOperationException at its
    /// cast, after the earlier fields were already written, and the device update is then not sent.
    /// </summary>
    public async Task UpdateLungModel(float? R, float? C, float? E, float? RR)
    {
        localDevice.CurrentModel.SimplifiedLungModel.ResistanceIn = (float) R;
        localDevice.CurrentModel.SimplifiedLungModel.Compliance = (float) C;
        localDevice.CurrentModel.SimplifiedLungModel.Effort = (float) E;
        localDevice.CurrentModel.SimplifiedLungModel.RespiratoryRate = (float) RR;
        localDevice.UpdateLungModel();
    }

    private async Task UpdateLungIni()
    {
        //if e_log.txt exists then grap the info and update the ini file
        string eLogPath = Path.Join(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "e_log.txt");
        string logPath = Path.Join(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "log.txt");
        // Runs only when both e_log.txt and log.txt exist beside the assembly; the first
        // case-insensitive "pitch=" in log.txt is used, so "Pitch=2.5" writes "2.5" to
        // lead_screw_pitch, while no match or no digits gives an empty value and leaves the INI
        // untouched.
        if (File.Exists(eLogPath) && File.Exists(logPath))
        {
            var logTxt = File.ReadAllText(logPath);
            var r = new Regex(@"pitch=(\d*\.?\d*)", RegexOptions.IgnoreCase);
            var match = r.Match(logTxt);
            var pitch = match.Groups[1].Value;
            if (pitch != "")
            {
                _iniHandler.Modules["(_ini_mechanical)"].Variables["lead_screw_pitch"].Value = pitch;
                _iniHandler.WriteFull();
            }
        }
    }
}

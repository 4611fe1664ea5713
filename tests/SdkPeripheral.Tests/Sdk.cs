using Xunit;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.RespiPro;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Sound;
using AltaLor.SDK.Vitals;

// The SDK keeps its state in statics (ASLControl.State, PeripheralHelper, static events): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SdkPeripheral.Tests;

/// <summary>
/// The SDK's object graph, built once in the order the SDK's start takes.
/// </summary>
public static class Sdk
{
    public static readonly SoundControl SoundControl;
    public static readonly PeripheralControl PeripheralControl;
    public static readonly PeripheralHandler PeripheralHandler;
    public static readonly ASLControl AslControl;
    public static readonly TruMonitorControl TruMonitorControl;
    public static readonly SoundHandler SoundHandler;
    public static readonly VitalsHandler VitalsHandler;
    public static readonly RpBoxControl RpBoxControl;
    public static readonly RespiProHandler RespiProHandler;

    static Sdk()
    {
        var spont = new SpontBreathControl();
        SoundControl = new SoundControl();
        PeripheralControl = new PeripheralControl(spont);
        PeripheralHandler = new PeripheralHandler(spont, PeripheralControl);
        AslControl = new ASLControl(PeripheralHandler);
        TruMonitorControl = new TruMonitorControl(AslControl);
        SoundHandler = new SoundHandler(SoundControl);
        VitalsHandler = new VitalsHandler(PeripheralHandler, AslControl, TruMonitorControl);
        RpBoxControl = new RpBoxControl();
        RespiProHandler = new RespiProHandler(RpBoxControl);
    }

    /// <summary>Puts the SDK in a running scenario, as the ASL's start does (after the graph is built, which resets the state).</summary>
    public static void Simulating()
    {
        ASLControl.State = ASLControl.AslStateEnum.SIMULATING;
        ASLControl.Mode = ASLControl.AslRunMode.Scenario;
    }

    private static double _simulationTime_s;

    /// <summary>Moves the virtual ventilator's clock on, as the simulation does.</summary>
    public static void Advance(double seconds)
    {
        _simulationTime_s += seconds;
        PeripheralControl.Pulse.UpdateSimulationTime(_simulationTime_s);
    }
}

/// <summary>Records what the SDK's static events carry while it lives.</summary>
public sealed class Recorder : IDisposable
{
    private readonly ConcurrentQueue<SDKDataReceivedEventArgs> _events = new();

    public Recorder()
    {
        PeripheralControl.OnDataReceived += Record;
        TruMonitorControl.OnDataReceived += Record;
        SoundControl.OnDataReceived += Record;
        RpBoxControl.OnDataReceived += Record;
        RespiProConnectionSettings.OnDataReceived += Record;
        VirtualVentilatorControl_PatientMechanics.OnDataReceived += Record;
        VirtualVentilatorControl_VentSettings.OnDataReceived += Record;
    }

    private void Record(SDKDataReceivedEventArgs e) => _events.Enqueue(e);

    public List<SDKDataReceivedEventArgs> Calls(string methodName) => _events.Where(e => e.MethodName == methodName).ToList();

    public SDKDataReceivedEventArgs Last(string methodName) => Calls(methodName).Last();

    public void Dispose()
    {
        PeripheralControl.OnDataReceived -= Record;
        TruMonitorControl.OnDataReceived -= Record;
        SoundControl.OnDataReceived -= Record;
        RpBoxControl.OnDataReceived -= Record;
        RespiProConnectionSettings.OnDataReceived -= Record;
        VirtualVentilatorControl_PatientMechanics.OnDataReceived -= Record;
        VirtualVentilatorControl_VentSettings.OnDataReceived -= Record;
    }
}

/// <summary>
/// A device on loopback that takes one TCP connection and records the lines it is sent.
/// </summary>
public sealed class LineDevice : IDisposable
{
    private readonly TcpListener _listener;
    private readonly Task<StreamReader> _reader;

    public LineDevice(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _reader = Task.Run(async () => new StreamReader((await _listener.AcceptTcpClientAsync()).GetStream(), Encoding.UTF8));
    }

    public string ReadLine()
    {
        Task<string?> line = _reader.WaitAsync(TimeSpan.FromSeconds(5)).Result.ReadLineAsync();
        Assert.True(line.Wait(TimeSpan.FromSeconds(5)), "nothing arrived");
        return line.Result!;
    }

    public void Dispose()
    {
        _listener.Stop();
        if (_reader.IsCompletedSuccessfully)
            _reader.Result.Dispose();
    }
}

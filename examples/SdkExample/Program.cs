// The SDK's caller: builds the SDK's object graph, prints its events, connects to the device
// (002's emulator on one end of a socat pty pair), loads the lung model from lung.vr3, runs it and
// prints the breaths the SDK finds.
//   socat pty,raw,echo=0,link=/tmp/ttyEmu pty,raw,echo=0,link=/tmp/ttyAsl &
//   dotnet run --project examples/SdkExample -- /tmp/ttyEmu /tmp/ttyAsl
using AltaLor.Isl.Emulator;
using AltaLor.SDK.Asl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.LungModels;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.RespiPro;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Settings;
using AltaLor.SDK.Sound;
using AltaLor.SDK.Vitals;
using AltaLor.SDK.Worksheet;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

// The device: the emulator on the first pty; the SDK opens the port EMULATE.ISL names, upper-cased
// and relative to its own folder, so the second pty is linked there as COM2.
using var stop = new CancellationTokenSource();
var emulator = new Emulator(NullLogger<Emulator>.Instance, args[0]).RunEmulator(stop.Token);
string folder = AppContext.BaseDirectory;
File.Delete(Path.Join(folder, "COM2"));
File.CreateSymbolicLink(Path.Join(folder, "COM2"), Path.GetFullPath(args[1]));
File.WriteAllText(Path.Join(folder, "EMULATE.ISL"), "COM2");

// The object graph, in the order the constructors need.
var settings = new SettingsControl();
var spont = new SpontBreathControl();
var sound = new SoundControl();
var lungModelControl = new LungModelControl(settings);
var peripheral = new PeripheralControl(spont);
var peripheralHandler = new PeripheralHandler(spont, peripheral);
var asl = new ASLControl(peripheralHandler);
var helper = new Helper(lungModelControl, spont, settings, peripheral);
var transition = new TransitionControl(lungModelControl, spont, asl);
var trending = new TrendingControl(lungModelControl, spont);
var randomization = new RandomizationControl(lungModelControl, spont, helper);
var truMonitor = new TruMonitorControl(asl);
var scenario = new ScenarioControl(sound, lungModelControl, spont, helper, peripheralHandler, asl, transition, settings, randomization, trending, truMonitor);
var aslHandler = new AslHandler(asl);
var scenarioHandler = new ScenarioHandler(scenario, settings);
var lungModelHandler = new LungModelHandler(lungModelControl, spont, helper, randomization, trending, settings, scenario, aslHandler);
var worksheetHandler = new WorksheetHandler(scenario, settings);
var soundHandler = new SoundHandler(sound);
var settingsHandler = new SettingsHandler(settings);
var vitalsHandler = new VitalsHandler(peripheralHandler, asl, truMonitor);
var respiProHandler = new RespiProHandler(new RpBoxControl());

scenarioHandler.EventSubscriber(e => Console.WriteLine($"event {e.MethodName}: {Describe(e.Data)}"));

if (!await aslHandler.ConnectASL(false))
{
    Console.WriteLine("No device on " + args[1]);
    return;
}
// lung.vr3 holds each lung's elastance (cmH2O/L); the device takes the total compliance (mL/cmH2O).
double resistance = Vr3Helper.GetDouble("(lung_model)", "r_trachea_in");
double compliance = 1000 / Vr3Helper.GetDouble("(lung_model)", "c_left_s0_a1") + 1000 / Vr3Helper.GetDouble("(lung_model)", "c_right_s0_a1");
double effort = Vr3Helper.GetDouble("(spont_breath)", "spont_insp_pressure");
double rate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate");
Console.WriteLine($"lung model: R {resistance} cmH2O/L/s, C {compliance} mL/cmH2O, effort {effort} cmH2O, rate {rate}/min");
await aslHandler.UpdateLungModel((float)resistance, (float)compliance, (float)effort, (float)rate);
await aslHandler.StartSim();

// The device's samples reach the SDK's pipeline; its analyser hands them on in batches, which
// become processed samples and, once a breath is whole, that breath's values.
var pipeline = ASLControl.localDevice.LocalPipeline;
var samples = new List<ProcessedData>();
for (var until = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < until; await Task.Delay(20))
{
    List<RawData> batch = await pipeline.Analyser.GetRawData();
    if (batch == null) continue;
    var litres = await CreateProcessedData.ConvertmLtoL(batch);
    samples.AddRange((await CreateProcessedData.ProcessData(litres, batch.SelectMany(raw => raw.VarsForAnalysis).ToList(), 0)).Data);
    var last = samples[^1];
    Console.WriteLine($"t {last.Time,6:F2} s  volume {last.TotalVolume,6:F1} mL  airway {last.AirwayPressure,5:F2}  muscle {last.MusclePressure,6:F2} cmH2O");
    var indices = await BreathParsing.GetBreathIndices(samples, 4.0, 4.0, 0.5, false, 0.002);
    var breaths = await BreathByBreath.GetBreathByBreathData(samples, indices, 0.002);
    foreach (var breath in breaths)
        Console.WriteLine("breath: " + string.Join(", ", breath.Mechanics.Select(row => $"{row.Name} {row.Value} {row.Unit}")));
    if (breaths.Count > 0) samples.RemoveRange(0, indices.EndExp[breaths.Count - 1]);
}

await aslHandler.StopSim();
await aslHandler.DisconnectASL();
stop.Cancel();
await emulator;
File.Delete(Path.Join(folder, "COM2"));
File.Delete(Path.Join(folder, "EMULATE.ISL"));

static string Describe(object data)
{
    try
    {
        string text = data is string s ? s : JsonConvert.SerializeObject(data, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        return text.Length > 100 ? text[..100] + "..." : text;
    }
    catch (Exception)
    {
        return data?.GetType().Name ?? "null";
    }
}

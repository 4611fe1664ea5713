/*
 * Builds the SDK's controls and handlers once, in the order the SDK's start uses, and records
 * every SDKDataReceivedEventArgs the handlers raise so tests can query them by method name. Tests
 * reach the single graph through Shared. Between cases they call ClearEvents and ResetVr3. Static
 * helpers build inputs from the live VR3 file: a lung model with every variable, a worksheet field
 * list, and a polling wait for work the SDK finishes on the thread pool.
 */
using Xunit;
using AltaLor.SDK.Asl;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.LungModels;
using AltaLor.SDK.Models;
using AltaLor.SDK.Peripheral;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Settings;
using AltaLor.SDK.Worksheet;

// The SDK's controls share static state (the VR3 file, the device, static events): one graph, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SdkModel.Tests;

/// <summary>The SDK's object graph in the constructor order of its start, with every OnDataReceived event recorded.</summary>
public sealed class SdkGraph
{
    /// <summary>
    /// Settings, Spont and Sound need no arguments, so field initializers build them; those run in
    /// textual order before the constructor body and before the VR3 snapshot further down.
    /// </summary>
    public readonly SettingsControl Settings = new();
    public readonly SpontBreathControl Spont = new();
    public readonly SoundControl Sound = new();
    public readonly LungModelControl Lmc;
    public readonly PeripheralControl Periph;
    public readonly PeripheralHandler PeriphH;
    public readonly ASLControl Asl;
    public readonly Helper Helper;
    public readonly TransitionControl Trans;
    public readonly TrendingControl Trend;
    public readonly RandomizationControl Rand;
    public readonly TruMonitorControl Tru;
    public readonly ScenarioControl Scen;
    public readonly AslHandler AslHandler;
    public readonly ScenarioHandler ScenarioHandler;
    public readonly LungModelHandler LungModelHandler;
    public readonly WorksheetHandler WorksheetHandler;
    public readonly SettingsHandler SettingsHandler;
    /// <summary>
    /// SDK threads fill this list as well as the test thread, so every access below locks on it.
    /// </summary>
    readonly List<SDKDataReceivedEventArgs> _events = new();

    SdkGraph()
    {
        // Each constructor takes only instances created on earlier lines, so this order cannot be
        // shuffled; Scen takes eleven of them and must follow all of its arguments.
        Lmc = new LungModelControl(Settings);
        Periph = new PeripheralControl(Spont);
        PeriphH = new PeripheralHandler(Spont, Periph);
        Asl = new ASLControl(PeriphH);
        Helper = new Helper(Lmc, Spont, Settings, Periph);
        Trans = new TransitionControl(Lmc, Spont, Asl);
        Trend = new TrendingControl(Lmc, Spont);
        Rand = new RandomizationControl(Lmc, Spont, Helper);
        Tru = new TruMonitorControl(Asl);
        Scen = new ScenarioControl(Sound, Lmc, Spont, Helper, PeriphH, Asl, Trans, Settings, Rand, Trend, Tru);
        AslHandler = new AslHandler(Asl);
        ScenarioHandler = new ScenarioHandler(Scen, Settings);
        LungModelHandler = new LungModelHandler(Lmc, Spont, Helper, Rand, Trend, Settings, Scen, AslHandler);
        WorksheetHandler = new WorksheetHandler(Scen, Settings);
        SettingsHandler = new SettingsHandler(Settings);

        ScenarioHandler.EventSubscriber(Record);
        ScenarioHandler.OnDataReceived += Record;
        LungModelHandler.OnDataReceived += Record;
        SettingsHandler.OnDataReceived += Record;
        WorksheetHandler.OnDataReceived += Record;
        // The host answers the settings control's GetUsers call with its user list.
        // ...and with the monitor's waveform options (id 0, "none", for each trace).
        PeripheralHelper.WaveformOptions = new WaveformDescriptions(new[] { "ecg", "bp", "spo2", "etco2" }
            .Select(type => new TruMonitorWaveformOptions { Type = type, WaveformId = 0, Description = "None", ImagePath = "none.png" }).ToList());
        // Colors 1 and 7 get the codes "#000001" and "#000007"; SetUser then gives the settings
        // control one user whose settings carry this palette.
        var palette = new Palettes();
        foreach (var color in new[] { 1, 7 })
            palette.PaletteColors.Add(new PaletteColors { ColorId = color, ColorCode = "#00000" + color, TextColor = "#ffffff" });
        Settings.SetUser(new List<Users> { new() { Username = "AltaLor", UserSettings = new UserSettings { Palette = palette } } });
    }

    /// <summary>The VR3 values as the SDK read them at start, put back by <see cref="ResetVr3"/>.</summary>
    readonly Dictionary<(string, string), string> _vr3AtStart = Vr3Helper.VR3Handler.Modules
        .SelectMany(m => m.Value.Variables.Select(v => ((m.Key, v.Key), v.Value.Value))).ToDictionary(x => x.Item1, x => x.Value);

    /// <summary>
    /// Writes each snapshotted value back into its module and variable, undoing changes made since
    /// the graph's fields were initialized, whether by the SDK or by tests.
    /// </summary>
    public void ResetVr3()
    {
        foreach (var ((module, name), value) in _vr3AtStart)
            Vr3Helper.VR3Handler.Modules[module].Variables[name].Value = value;
    }

    void Record(SDKDataReceivedEventArgs e) { lock (_events) _events.Add(e); }

    /// <summary>
    /// Returns a filtered copy, so the caller can enumerate it while SDK threads keep recording.
    /// </summary>
    public List<SDKDataReceivedEventArgs> Events(string method)
    {
        lock (_events) return _events.Where(e => e.MethodName == method).ToList();
    }

    public void ClearEvents() { lock (_events) _events.Clear(); }

    public static double Vr3(string module, string name) => Vr3Helper.GetDouble(module, name);

    /// <summary>A lung model of the given patient type whose parameters are every variable of the live VR3 file.</summary>
    public static LungModel Model(string name, int patientTypeId = 1, string type = "Adult")
    {
        var model = new LungModel
        {
            LungModelId = Guid.NewGuid(),
            Name = name,
            PatientTypeId = patientTypeId,
            PatientType = new PatientTypes { PatientTypeId = patientTypeId, Type = type },
            SimplifiedLungModel = new SimplifiedLungModels(),
        };
        // Adds one parameter per module variable with the file's current value, so the model
        // starts as a copy of the live VR3 file.
        foreach (var module in Vr3Helper.VR3Handler.Modules)
            foreach (var v in module.Value.Variables)
                model.LungModelParameters.Add(new LungModelParameters { LungModelId = model.LungModelId, Module = module.Key, VariableName = v.Key, Value = v.Value.Value });
        return model;
    }

    /// <summary>
    /// Single throws when no parameter matches the name, or when more than one does, as with the
    /// same name in two modules.
    /// </summary>
    public static void SetParam(LungModel model, string variable, string value) =>
        model.LungModelParameters.Single(p => p.VariableName == variable).Value = value;

    /// <summary>The worksheet's field list as the database hands it over: the sections the SDK looks up, plus an equipment field.</summary>
    public static List<WorksheetFields> Worksheet()
    {
        var fields = new List<WorksheetFields>();
        // Order is the list's count before the add, so fields are numbered 0 to 10 in the order of
        // the calls below.
        WorksheetFields Add(string label, string displayAs, string? dbObject = null, string? dbField = null, Guid? parent = null)
        {
            var f = new WorksheetFields { FieldId = Guid.NewGuid(), Label = label, DisplayAs = displayAs, DbObject = dbObject, DbField = dbField, Parent = parent, Order = fields.Count };
            fields.Add(f);
            return f;
        }
        Add("Psychomotor Skills Required", "unorderedTextList");
        Add("Cognitive Activities Required", "unorderedTextList");
        Add("Learning Goals", "orderedTextList");
        Add("Learning Objectives", "orderedTextList");
        Add("Setting Environment", "checkboxList");
        Add("Learner Roles", "checkboxList");
        Add("Confederate Roles", "checkboxList");
        Add("Prebrief", "unorderedTextList", "PrebriefChecklistToScenarioMapping");
        Add("Non-medical Props", "unorderedTextList", "NonMedicalPropToScenarioMapping");
        // The equipment group is field 9; the ET tube size field points at it through Parent and
        // maps to Size of EtTubeEquipmentInfo.
        var equipment = Add("Equipment", "group");
        Add("ET tube size", "text", "EtTubeEquipmentInfo", "Size", equipment.FieldId);
        return fields;
    }

    /// <summary>Polls until the condition holds; the SDK finishes some steps on the thread pool (async void handlers).</summary>
    public static void WaitFor(Func<bool> condition, int seconds = 2)
    {
        // Checks every 10 ms up to seconds × 100 times, so the default of 2 gives 200 checks over
        // about two seconds; the assert checks once more and fails the test if the condition still
        // does not hold.
        for (int i = 0; i < seconds * 100 && !condition(); i++) Thread.Sleep(10);
        Assert.True(condition());
    }

    static SdkGraph? _shared;
    /// <summary>
    /// Built on first access and reused by every later test; parallelization is disabled for the
    /// assembly, so only one test at a time uses it.
    /// </summary>
    public static SdkGraph Shared => _shared ??= new SdkGraph();
}

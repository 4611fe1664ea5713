/*
 * Tests PeripheralHandler on the static Sdk graph: each call's output is read from the static
 * events that a Recorder catches while it lives, and Last takes the newest call of a given name.
 * xUnit builds a new instance for each test, so the constructor sets the waveform options and the
 * simulating state again before every test. The expected values come from those options and from
 * the parameters each test passes in.
 */
using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SdkPeripheral.Tests;

public class PeripheralTests
{
    public PeripheralTests()
    {
        // The waveform choices the host loads; the ECG one with no CSV shipped for it.
        PeripheralHelper.WaveformOptions = new WaveformDescriptions(new List<TruMonitorWaveformOptions>
        {
            new() { Type = "ecg", WaveformId = 1, Description = "Sinus Rhythm", LowerLimit = 40, UpperLimit = 180 },
            new() { Type = "ecg", WaveformId = 2, Description = "Torsades: 1/2", LowerLimit = 40, UpperLimit = 180 },
            new() { Type = "bp", WaveformId = 1, Description = "Normal" },
            new() { Type = "spo2", WaveformId = 1, Description = "Normal" },
            new() { Type = "etco2", WaveformId = 1, Description = "Normal" },
        });
        // Sets ASLControl's State to SIMULATING and its Mode to Scenario, which are static and so
        // may have been changed by a previous test.
        Sdk.Simulating();
    }

    /// <summary>
    /// The waveform's description is a JSON array of string rows; row 30 of the sinus ECG, for
    /// example, is ["0.300", "1.185"].
    /// </summary>
    private static string[][] Trace(WaveformData waveform) => JsonConvert.DeserializeObject<string[][]>(waveform.description)!;

    [Fact]
    public async Task Vitals_labs_images_notes_and_waveforms_arrive_in_the_events()
    {
        using var recorder = new Recorder();
        var handler = Sdk.PeripheralHandler;

        await handler.SetAllParameters(new VitalsParameters { HeartRate = 72, Systolic = 120, Diastolic = 80, Spo2 = 97, Etco2 = 38, Rr = 14, Temp = 37 },
            new VitalsWaveforms { Ecg = 1, Bp = 1, SpO2 = 1, EtCo2 = 1 });
        var vitals = (TruMonitorData)recorder.Last("SendVitalsValues").Data;
        // The mean pressure for 120/80 is 80 + (120 − 80) / 3 = 93.3, sent as 93.
        Assert.Equal(93, vitals.parameters.Single(p => p.type == "systolic").map);
        // The heart rate limits come from the options entry for ECG waveform 1 (LowerLimit 40,
        // UpperLimit 180).
        Assert.Equal((180, 40), (vitals.parameters.Single(p => p.type == "heartRate").max, vitals.parameters.Single(p => p.type == "heartRate").min));
        string[][] ecg = Trace(vitals.waveforms.Single(w => w.type == "ecg"));
        Assert.Equal(100, ecg.Length);
        Assert.Equal(new[] { "0.300", "1.185" }, ecg[30]);
        Assert.All(new[] { "bp", "spo2", "etco2" }, type => Assert.NotEmpty(Trace(vitals.waveforms.Single(w => w.type == type))));

        await handler.SetInvestigations(new PatientConditions
        {
            VitalsImages = new VitalsImages { XRayImage = new Images { ImagePath = "chest.png" } },
            VitalsLabsAbg = new VitalsLabsAbg { PH = 7.31 },
            VitalsLabsBio = new VitalsLabsBio(),
            VitalsLabsHema = new VitalsLabsHema { Hb = 13.5 },
        });
        JObject labs = JObject.Parse((string)recorder.Last("SendLabDetails").Data);
        Assert.Equal(7.31, (double)labs.SelectToken("labs.bloodGas[?(@.key == 'abg_ph')].value")!);
        // Only the panels with a value set are shown: blood gas (pH) and haematology (Hb) are
        // visible, while the empty biochemistry object is not.
        Assert.Equal(new[] { true, false, true }, new[] { "bloodGas", "biochemistry", "haem" }.Select(t => (bool)labs.SelectToken($"labVisibilities[?(@.type == '{t}')].visible")!));

        await handler.UpdateImage("ct", "head.png");
        var images = JsonConvert.DeserializeObject<List<TruMonImageNoDesc>>((string)recorder.Last("SendImageDetails").Data)!;
        // The CT image is added after the X-ray already set, and both stay in the list in that
        // order.
        Assert.Equal(new[] { ("xray", "chest.png"), ("ct", "head.png") }, images.Select(i => (i.type, i.temporaryImageFileName)));

        await handler.SendNotes("Patient anxious");
        Assert.Equal("Patient anxious", recorder.Last("SendNotes").Data);

        await handler.UpdateVitals("heartRate", "110");
        // A waveform id of "-1" clears the BP trace: it is sent with a null id and an empty
        // description.
        await handler.UpdateWaveform("bp", "-1");
        vitals = (TruMonitorData)recorder.Last("SendVitalsValues").Data;
        Assert.Equal(110, vitals.parameters.Single(p => p.type == "heartRate").value);
        Assert.Equal((null, ""), (vitals.waveforms.Single(w => w.type == "bp").waveformId, vitals.waveforms.Single(w => w.type == "bp").description));
    }

    [Fact]
    public async Task A_waveform_with_no_csv_is_sent_with_its_id_and_an_empty_trace()
    {
        using var recorder = new Recorder();
        // ECG option 2 has no CSV, so it is sent with its id and an empty trace instead of
        // failing.
        await Sdk.PeripheralHandler.SetAllParameters(new VitalsParameters { HeartRate = 150 }, new VitalsWaveforms { Ecg = 2 });
        var ecg = ((TruMonitorData)recorder.Last("SendVitalsValues").Data).waveforms.Single(w => w.type == "ecg");
        Assert.Equal((2, ""), (ecg.waveformId, ecg.description));
    }
}

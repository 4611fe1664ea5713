/*
 * Drives the virtual ventilator through the shared PeripheralHandler. Each test sets a mode and
 * its settings, advances the simulated clock with Sdk.Advance, and checks what the SDK pushes
 * through its static events, captured by a Recorder. Scalars, waveforms, loops and hold outputs
 * are read back from the JSON those events carry. Each test first puts the static ASL state into a
 * simulating scenario.
 */
using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.PulseHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SdkPeripheral.Tests;

public class VirtualVentilatorTests
{
    public VirtualVentilatorTests()
    {
        // xUnit creates a new instance for each test, so the simulating state is set again before
        // every test.
        Sdk.Simulating();
    }

    /// <summary>The scalars of the last frame the ventilator pushed, by id.</summary>
    private static Dictionary<string, string> LastScalars(Recorder recorder)
    {
        // Turns the last frame's patientMechanics array of id and value pairs into a map;
        // ToDictionary throws if an id repeats.
        var frame = JObject.Parse((string)recorder.Last("PushPatientMechanicsUpdateToHub").Data);
        return frame["patientMechanics"]!.ToDictionary(m => (string)m["id"]!, m => (string)m["value"]!);
    }

    private static double Plateau(string holdOutput) => (double)JObject.Parse(holdOutput)["PressureValue"]!;

    /// <summary>
    /// In pressure support the expected peak is PEEP plus the support, so 5 + 8 gives 13; in the
    /// other two cases the setting comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData("vc_ac", "tidalVolume", 450, "tidalVolume", "450")]
    [InlineData("ac_pc", "peakInspiratoryPressure", 22, "peakInspiratoryPressure", "22")]
    [InlineData("cpap_plus_ps", "deltaPressureSupport", 8, "peakInspiratoryPressure", "13")]
    public void A_mode_and_its_settings_become_the_engine_action_and_come_back_in_the_mechanics(string mode, string setting, double value, string scalar, string expected)
    {
        // Created before the mode is set, so both the mode push and the frame after one simulated
        // second are captured.
        using var recorder = new Recorder();
        var handler = Sdk.PeripheralHandler;
        handler.SetModeOfVentilation(mode);
        Assert.True(handler.SetVentilatorSetting("positiveEndExpiredPressure", 5));
        Assert.True(handler.SetVentilatorSetting(setting, value));
        Assert.Equal(mode, recorder.Last("PushVentActiveModeUpdateToHub").Data);

        Sdk.Advance(1);

        var scalars = LastScalars(recorder);
        Assert.Equal(expected, scalars[scalar]);
        Assert.Equal("5", scalars["positiveEndExpiratoryPressure"]);
    }

    [Fact]
    public void Holds_report_the_plateau_and_patient_mechanics_drive_the_breaths_while_the_ventilator_stands_by()
    {
        var handler = Sdk.PeripheralHandler;
        handler.SetModeOfVentilation("ac_pc");
        handler.SetVentilatorSetting("positiveEndExpiredPressure", 6);
        handler.SetVentilatorSetting("peakInspiratoryPressure", 24);
        Sdk.Advance(1);

        // With PIP 24 and PEEP 6, an inspiratory hold reports 24, an expiratory hold reports 6,
        // and releasing the hold reports 0.
        Assert.Equal(24, Plateau(handler.PerformInspiratoryHold(true)));
        Assert.Equal(6, Plateau(handler.PerformExpiratoryHold(true)));
        Assert.Equal(0, Plateau(handler.PerformInspiratoryHold(false)));

        // Created after the holds, so only frames after the switch to standby are counted.
        using var recorder = new Recorder();
        Assert.True(handler.SetVentInStandbyMode("ac_pc", true));
        Sdk.PeripheralControl.Pulse.UserNewPatientAction(ExtractPatientActionForPulse.BuildPatientActionDTO(new LungModelData(), new SpontBreathData()));
        Sdk.Advance(8);

        // The distinct breath states over eight simulated seconds, sorted, must be exactly the two
        // patient-initiated phases.
        var states = recorder.Calls("PushPatientMechanicsUpdateToHub")
            .Select(e => (string)JObject.Parse((string)e.Data).SelectToken("patientMechanics[?(@.id == 'breathState')].value")!).Distinct();
        Assert.Equal(new[] { "PatientInitiatedExhale", "PatientInitiatedInhale" }, states.Order());
    }

    [Fact]
    public void Waveforms_and_loops_are_built_from_the_engine_answers()
    {
        var handler = Sdk.PeripheralHandler;
        handler.SetModeOfVentilation("vc_ac");
        handler.SetVentilatorSetting("respirationRate", 20);
        handler.SetVentilatorSetting("tidalVolume", 500);
        handler.SetVentilatorSetting("flow", 60);
        handler.SetVentilatorSetting("inspiratoryTime", 1);
        // Loop parameters are reset before recording starts, and the first recorded loop push is
        // the one checked.
        Sdk.PeripheralControl.PatientMechanics.ResetParametersForLoops();
        using var recorder = new Recorder();

        Sdk.Advance(7);

        var samples = recorder.Calls("PushPatientMechanicsWaveformsUpdateToHub")
            .SelectMany(e => JsonConvert.DeserializeObject<List<ProcessedChartData>>((string)e.Data)!).ToList();
        // The samples must include the end of inspiration (volume 500 at flow 60) and a sample at
        // zero volume and zero flow.
        Assert.Contains(samples, s => s.TotalVolume == 500 && s.Flow == 60);
        Assert.Contains(samples, s => s.TotalVolume == 0 && s.Flow == 0);

        var loop = JsonConvert.DeserializeObject<List<LoopData>>((string)recorder.Calls("PushVentLoopsUpdateToHub").First().Data)!;
        Assert.Equal(68, loop.Count);
        Assert.Contains(loop, l => l.pVpoint?.SingleOrDefault() is { volume: 500 });
    }

    [Fact]
    public void A_peak_pressure_below_peep_is_raised_to_peep()
    {
        using var recorder = new Recorder();
        var handler = Sdk.PeripheralHandler;
        handler.SetModeOfVentilation("ac_pc");
        handler.SetVentilatorSetting("peakInspiratoryPressure", 4);
        handler.SetVentilatorSetting("positiveEndExpiredPressure", 9);

        Sdk.Advance(1);

        // PIP 4 is below PEEP 9, so the reported peak is raised to 9.
        Assert.Equal("9", LastScalars(recorder)["peakInspiratoryPressure"]);
    }

    [Fact]
    public void A_virtual_ventilator_that_connects_is_reported_connected()
    {
        using var recorder = new Recorder();
        // Device and VentMonitorConnected are static, so the finally block puts both back for
        // later tests.
        string device = ASLControl.Device;
        ASLControl.Device = "Standalone";
        try
        {
            PeripheralHelper.VentMonitorConnected = true;
            Assert.True((bool)recorder.Last("SendVentConnectionStatus").Data);
        }
        finally
        {
            PeripheralHelper.VentMonitorConnected = false;
            ASLControl.Device = device;
        }
    }
}

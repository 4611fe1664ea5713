/*
 * Checks how LungModelHandler turns named parameters into Vr3 values, device models and saved
 * summaries. Every test starts with Baseline, which puts the shared graph back to an adult normal
 * model and clears the recorded events, so assertions only see what the test itself causes.
 * Parameters are set by module and display name, then read back with Vr3, from the device's iModel
 * or from the recorded events.
 */
using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

public class LungModelTests
{
    readonly SdkGraph g = Shared;

    /// <summary>
    /// TimePerChange is zeroed before any SetParam so each change applies at once rather than
    /// turning into a trend, as WithATimePerChangeAChangeBecomesATrend shows with a nonzero time.
    /// </summary>
    internal static async Task Baseline(SdkGraph g)
    {
        g.ResetVr3();
        g.Helper.TimePerChange = 0;
        await g.Trend.RemoveAllTrends();
        await g.Rand.RemoveAllRandomization();
        g.Helper.ActiveLungModel = Model("Adult normal");
        await g.LungModelHandler.SetParam("(lung_model)", "Trachea", "5");
        await g.LungModelHandler.SetParam("(lung_model)", "Compliance", "40");
        await g.LungModelHandler.SetParam("(spont_breath)", "Effort", "5");
        await g.LungModelHandler.SetParam("(spont_breath)", "Respiratory Rate", "15");
        // Pushes the same four values to the device model; clearing events afterwards hides the
        // sends Baseline itself caused.
        await g.LungModelHandler.UpdateLungModel(5, 40, 5, 15);
        g.ClearEvents();
    }

    [Fact]
    public async Task SettingParametersWritesTheVr3_SendsItAndTheDeviceGetsTheModel()
    {
        await Baseline(g);
        var lmh = g.LungModelHandler;
        await lmh.SetParam("(lung_model)", "Trachea", "20");
        await lmh.SetParam("(lung_model)", "Compliance", "25");
        await lmh.SetParam("(spont_breath)", "Effort", "8");
        await lmh.SetParam("(spont_breath)", "Respiratory Rate", "20");

        // Trachea sets in and out together; the total compliance is split over both lungs as 2000 / C.
        Assert.Equal(20, Vr3("(lung_model)", "r_trachea_in"));
        Assert.Equal(20, Vr3("(lung_model)", "r_trachea_out"));
        Assert.Equal(80, Vr3("(lung_model)", "c_left_s0_a1"));
        Assert.Equal(80, Vr3("(lung_model)", "c_right_s0_a1"));
        Assert.Equal(8, Vr3("(spont_breath)", "spont_insp_pressure"));
        Assert.Equal(20, Vr3("(spont_breath)", "breathing_rate"));
        var sent = (LungModelData)g.Events("SendVR3").Last().Data;
        Assert.Equal("25", sent.LungModel.Single(p => p.Name == "Compliance").Value);

        await lmh.UpdateLungModel(20, 25, 8, 20);
        var device = ASLControl.localDevice.iModel;
        Assert.Equal(20, device.RTracheaIn);
        // The device gets 12.5 per lung, half of 25, and holds it as 1000 / 12.5 = 80.
        Assert.Equal(1000f / 12.5f, device.LeftCompliances.c_s0_a1, 3);
        // An effort of 8 shows on the device as a profile falling to -8.
        Assert.Equal(-8, device.EffortProfile.Min(), 1);

        // Saving reads the live values back into the model and sends its summary to the database.
        var model = Model("Saved");
        // SaveLungModel fills the given model's parameters from the live values, so model is
        // checked after the call as well as its return value.
        var saved = lmh.SaveLungModel(model);
        Assert.Equal("80", model.LungModelParameters.Single(p => p.VariableName == "c_left_s0_a1").Value);
        Assert.Contains("\"r_trachea_in\"", saved.JsonData);
        var summary = (SimplifiedLungModels)Assert.Single(g.Events("UpdateSimplifiedLungModels")).Data;
        Assert.Equal("DbApiCall", g.Events("UpdateSimplifiedLungModels")[0].CallType);
        // One tuple comparison checks all five summary fields together.
        Assert.Equal((20, 25, 8, 20, 0.9), (summary.ResistanceIn, summary.Compliance, summary.Effort, summary.RespiratoryRate, summary.InspTime));
    }

    [Theory]
    [InlineData("Trachea", "0.4", "r_trachea_in", 3)]     // rounded, then raised to the adult tracheal minimum
    [InlineData("Trachea", "400", "r_trachea_in", 90)]    // lowered to the adult maximum
    [InlineData("Compliance", "500", "c_left_s0_a1", 2000.0 / 150)] // adult maximum 150
    [InlineData("Effort", "6.1", "spont_insp_pressure", 6.5)]       // effort goes up to the next 0.5
    public async Task ValuesAreRoundedAndKeptInThePatientTypesRange(string name, string value, string variable, double expected)
    {
        await Baseline(g);
        // Only Effort lives in the spont_breath module here; Trachea and Compliance are in
        // lung_model.
        var module = name == "Effort" ? "(spont_breath)" : "(lung_model)";
        await g.LungModelHandler.SetParam(module, name, value);
        // Six decimals let the compliance case match 2000 / 150 = 13.333….
        Assert.Equal(expected, Vr3(module, variable), 6);
    }

    [Fact]
    public async Task AnUnknownParameterChangesNothing()
    {
        await Baseline(g);
        await g.LungModelHandler.SetParam("(lung_model)", "No Such Parameter", "12");
        Assert.Equal(5, Vr3("(lung_model)", "r_trachea_in"));
        // Baseline's compliance of 40 gives 2000 / 40 = 50 per lung, so both values are unchanged.
        Assert.Equal(50, Vr3("(lung_model)", "c_left_s0_a1"));
        // Baseline cleared events, so this single SendVR3 is the one the unknown name still
        // causes.
        Assert.Single(g.Events("SendVR3"));
    }

    [Fact]
    public async Task ApneaZeroesTheEffortOnTheDevice_AndLeavingItRestoresTheEffort()
    {
        await Baseline(g);
        await g.LungModelHandler.SetApnea(true);
        Assert.Equal(0, Vr3("(spont_breath)", "spont_insp_pressure"));
        // In apnea the profile is flat at zero.
        Assert.Equal(0, ASLControl.localDevice.iModel.EffortProfile.Min());

        await g.LungModelHandler.SetApnea(false);
        Assert.Equal(5, Vr3("(spont_breath)", "spont_insp_pressure"));
        Assert.Equal(-5, ASLControl.localDevice.iModel.EffortProfile.Min(), 1);

        // An effort of exactly "0" is taken as apnea, which reaches the device at once; leaving it
        // restores the effort set before.
        await g.LungModelHandler.SetParam("(spont_breath)", "Effort", "0");
        Assert.Equal(0, ASLControl.localDevice.iModel.EffortProfile.Min());
        await g.LungModelHandler.SetApnea(false);
        Assert.Equal(5, Vr3("(spont_breath)", "spont_insp_pressure"));
    }

    [Fact]
    public async Task WithATimePerChangeAChangeBecomesATrend()
    {
        await Baseline(g);
        g.LungModelHandler.SetTimePerChange("30");
        await g.LungModelHandler.SetParam("(lung_model)", "Trachea", "25");
        // Set back at once so only the Trachea change is timed.
        g.LungModelHandler.SetTimePerChange("0");

        // The value stays at Baseline's 5 because the change was stored as a 30 s linear trend
        // ending at 25.
        Assert.Equal(5, Vr3("(lung_model)", "r_trachea_in"));
        var trend = Assert.Single(g.LungModelHandler.GetTrends());
        Assert.Equal((TrendType.LINEAR, 25.0, 30.0), (trend.Type, trend.EndValue, trend.TotalTrendTime));
    }

    [Fact]
    public async Task SavingAnObstructiveOrCustomModelKeepsOneDecimalOfCompliance()
    {
        await Baseline(g);
        // Obstructive (4) and custom (5) models keep one decimal of compliance; other types round to a whole number.
        foreach (var (id, compliance) in new[] { (4, 12.5), (5, 12.5), (1, 12.0) })
        {
            // The same graph is reused on each pass, so Last picks the summary this pass's save
            // produced.
            g.Helper.ActiveLungModel = Model("Active", id, "Infant"); // compliance steps of 0.1
            await g.LungModelHandler.SetParam("(lung_model)", "Compliance", "12.5");
            g.LungModelHandler.SaveLungModel(Model("Saved", id));
            Assert.Equal(compliance, ((SimplifiedLungModels)g.Events("UpdateSimplifiedLungModels").Last().Data).Compliance);
        }
    }
}

/*
 * Drives the spontaneous-breath effort through the shared SdkGraph. Each test restores the
 * baseline model from LungModelTests and clears the recorded events. It then changes a setting or
 * runs the effort generator, and checks the stored Vr3 value and the profile last recorded under
 * SendBreathProfile.
 */
using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

public class BreathEffortHandlerTests
{
    readonly SdkGraph g = Shared;

    [Fact]
    public async Task TheShortestNeuralITimeAt53BreathsAMinuteGivesANewProfile()
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetParam("(spont_breath)", "Inspiratory Hold", "0");
        await g.LungModelHandler.SetParam("(spont_breath)", "Respiratory Rate", "53");
        g.ClearEvents();

        // 0.1 s of a 1.13 s breath is stored as 9 %: a rise of 51 samples and no hold.
        await g.LungModelHandler.SetParam("(spont_breath)", "Neural I-Time", "0.1");

        Assert.Equal(9, Vr3("(spont_breath)", "insp_rise"));
        var profile = (List<SpontBreathData.Data>)g.Events("SendBreathProfile").Last().Data;
        // Worked count: 500 samples a second over one breath at 53 a minute gives 30000 / 53,
        // which is 566 in integer arithmetic.
        Assert.Equal(500 * 60 / 53, profile.Count);
    }

    [Fact]
    public async Task AComputedFirstOrderEffortIsPublishedAsTheNewProfile()
    {
        await LungModelTests.Baseline(g);
        var before = BreathEffortHandler.PressureProfile;
        g.ClearEvents();

        // The 50 ms timer runs the first-order generator.
        BreathEffortHandler.ComputeEffort();

        // The new profile may land after ComputeEffort returns, so the test polls until the static
        // profile is replaced and an event is recorded.
        WaitFor(() => BreathEffortHandler.PressureProfile != before && g.Events("SendBreathProfile").Any());
        var profile = (List<SpontBreathData.Data>)g.Events("SendBreathProfile").Last().Data;
        Assert.Same(BreathEffortHandler.PressureProfile, profile);
        // The baseline rate of 15 a minute gives 30000 / 15 = 2000 samples.
        Assert.Equal(500 * 60 / 15, profile.Count);
    }
}

/*
 * Drives trends, transitions and randomization on the shared SDK graph while the emulator
 * breathes. The tests check both the SDK's own state and the models it hands the device.
 * GraphOnEmulator connects the graph once per test class. The test class hooks the local device's
 * model-changed event and records each model sent with its time, so the sent values can be
 * compared with the expected curve. Transitions are ticked by hand through the private
 * CheckForUpdates after their start times are moved back, and the simulation is stopped after
 * every test.
 */
using System.Reflection;
using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Devices;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using SdkDevice.Tests;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

/// <summary>The shared graph's device: 002's emulator, connected through the graph's AslHandler and disconnected at the end.</summary>
public sealed class GraphOnEmulator : IDisposable
{
    readonly EmulatorOnPty _emulator = new();

    /// <summary>
    /// A constructor cannot await, so .Result blocks until connecting has finished.
    /// </summary>
    public GraphOnEmulator() => Assert.True(Shared.AslHandler.ConnectASL(false).Result);

    public void Dispose()
    {
        // The disconnect completes before the emulator it talks to is disposed.
        Shared.AslHandler.DisconnectASL().Wait();
        _emulator.Dispose();
    }
}

/// <summary>Trends and random draws step once per breath of the device and send each new value to it; transitions once per tick of their timer.</summary>
public class TrendTransitionRandomTests : IClassFixture<GraphOnEmulator>, IDisposable
{
    readonly SdkGraph g = Shared;
    readonly List<(DateTime At, double R, double C)> _sent = new();

    /// <summary>
    /// xUnit builds a new instance for each test, so each test hooks the handler once and Dispose
    /// unhooks it.
    /// </summary>
    public TrendTransitionRandomTests(GraphOnEmulator device) => ASLControl.localDevice.OnLungModelChanged += Sent;

    public void Dispose()
    {
        ASLControl.localDevice.OnLungModelChanged -= Sent;
        g.AslHandler.StopSim().Wait();
    }

    /// <summary>Each model the SDK hands the device: when, its tracheal resistance and its total compliance (mL/cmH2O).</summary>
    void Sent(Device device, LungModel _)
    {
        var m = device.iModel;
        // Total compliance is the sum of 1000 / c over both lungs: c of 50 on each side gives 20 +
        // 20 = 40, and 100 on each side gives 20.
        lock (_sent) _sent.Add((DateTime.Now, m.RTracheaIn, 1000 / m.LeftCompliances.c_s0_a1 + 1000 / m.RightCompliances.c_s0_a1));
    }

    /// <summary>
    /// Copying under the lock keeps assertions from racing the handler that adds models on another
    /// thread.
    /// </summary>
    List<(DateTime At, double R, double C)> SentSince(int index) { lock (_sent) return _sent.Skip(index).ToList(); }

    /// <summary>The device runs the baseline model at 240 breaths a minute; the models sent after this are recorded.</summary>
    async Task Breathing()
    {
        await g.LungModelHandler.UpdateLungModel(5, 40, 5, 240);
        Assert.True(await g.AslHandler.StartSim());
        // Clearing after the start means only models sent because of what the test does next are
        // recorded; at 240 breaths a minute that is four a second.
        lock (_sent) _sent.Clear();
    }

    /// <summary>
    /// Same sum as in Sent, but read from the VR3 values instead of the device model.
    /// </summary>
    double Compliance() => 1000 / Vr3("(lung_model)", "c_left_s0_a1") + 1000 / Vr3("(lung_model)", "c_right_s0_a1");

    LungModelData.LungModelParam Param(string name) => g.Lmc.CurrentLungModel.LungModel.Single(p => p.Name == name);

    [Theory]
    [InlineData(5, TrendType.LINEAR, 500, 90)]      // a target above the adult maximum ends at 90
    [InlineData(10, TrendType.EXPONENTIAL, 40, 40)] // 10 × 2^t
    [InlineData(40, TrendType.EXPONENTIAL, 10, 10)] // 40 × 2^-t, falling
    public async Task ATrendStepsTheDevicesModelEachBreathToItsCappedTarget(double begin, TrendType type, double target, double end)
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetParam("(lung_model)", "Trachea", begin.ToString());
        await Breathing();
        // The trend runs for 2 s, and its type is passed as the enum's integer value in a string.
        await g.LungModelHandler.SetTrend("(lung_model)", "Trachea", "2", target.ToString(), ((int)type).ToString());
        var trend = Assert.Single(g.Trend.Trends);
        Assert.Equal(end, trend.EndValue);
        // Waits until the trend has finished and been removed.
        WaitFor(() => g.Trend.Trends.Count == 0, 5);

        // Each breath sends the device the value the trend has reached (in whole cmH2O/L/s), the last one its end.
        double Reached(DateTime at)
        {
            // part is the fraction of the 2 s already gone, held at 1 after the end. For 10 → 40
            // exponential at 1 s: 10 × 4^0.5 = 20. For 5 → 90 linear at 1 s: 47.5.
            var part = Math.Min((at - trend.TrendStarted).TotalSeconds / 2, 1);
            return type == TrendType.LINEAR ? begin + (end - begin) * part : begin * Math.Pow(end / begin, part);
        }
        var sent = SentSince(0);
        Assert.True(sent.Count >= 3, $"{sent.Count} models sent");
        // The tolerance of 2 covers values sent in whole units and the gap between a step and the
        // time it was recorded.
        Assert.All(sent, s => Assert.Equal(Reached(s.At), s.R, 2.0));
        // The last model sent holds the exact end value, and the VR3 file ends there too.
        Assert.Equal(end, sent[^1].R);
        Assert.Equal(end, Vr3("(lung_model)", "r_trachea_in"));
        Assert.False(Param("Trachea").Trending);
        // The trend list last sent to the client is empty.
        Assert.Empty((List<TrendModel>)g.Events("SendTrends").Last().Data);
    }

    [Fact]
    public async Task AConditionWithATransitionTimeMovesTheLungModelThere()
    {
        await LungModelTests.Baseline(g);
        var target = Model("Target");
        SetParam(target, "r_trachea_in", "25");
        SetParam(target, "r_trachea_out", "25");
        SetParam(target, "c_left_s0_a1", "100");   // 20 mL/cmH2O in all
        SetParam(target, "c_right_s0_a1", "100");
        SetParam(target, "spont_insp_pressure", "15");
        var condition = new PatientConditions { PatientConditionId = Guid.NewGuid(), LungModel = target, TransitionTime = 10 };
        g.Scen.CurrentCondition = condition;
        var over = 0;
        EventHandler onOver = (_, _) => over++;
        TransitionControl.TransitionOver += onOver;
        try
        {
            // The timer is stopped right after the transitions are set up, so from here they move
            // only when ticked by hand.
            await g.Scen.SetLungModel(condition, condition.TransitionTime);
            await g.Trans.StopTimer();
            Thread.Sleep(100); // lets a tick the timer already fired finish
            Assert.True(g.Scen.Transitioning);
            var moving = g.Trans.Transitions.Select(t => t.Name).ToList();
            Assert.Contains("Trachea", moving);
            Assert.Contains("Compliance", moving);
            Assert.Contains("Effort", moving);
            Assert.DoesNotContain("Respiratory Rate", moving); // unchanged values do not move

            // One tick of the transition timer just before 0 and 5 seconds into the transition, and at 10
            // (effort rounds up to the next 0.5, so the ticks are taken a little early).
            var tick = typeof(TransitionControl).GetMethod("CheckForUpdates", BindingFlags.NonPublic | BindingFlags.Instance)!;
            var seen = new List<(double, double, double)>();
            foreach (var second in new[] { -0.1, 4.9, 10 })
            {
                // Moving TransitionStarted back by second seconds makes the tick see that much
                // time gone; at -0.1 the start lies just ahead of now.
                foreach (var t in g.Trans.Transitions) t.TransitionStarted = DateTime.Now.AddSeconds(-second);
                tick.Invoke(g.Trans, new object?[] { null });
                // At 10 s the transitions finish and are removed, and the wait lets that happen
                // before the values are read.
                WaitFor(() => second < 10 || g.Trans.Transitions.Count == 0);
                seen.Add((Vr3("(lung_model)", "r_trachea_in"), Math.Round(Compliance(), 3), Vr3("(spont_breath)", "spont_insp_pressure")));
            }

            // At 4.9 s the trachea goes 5 → 25 and reaches 14.8, sent as 15; effort goes 5 → 15
            // and reaches 9.9, which rounds up to 10.
            Assert.Equal(new[] { (5.0, 40.0, 5.0), (15.0, 30.0, 10.0), (25.0, 20.0, 15.0) }, seen);
            // TransitionOver must fire exactly once, and the scenario must leave the transitioning
            // state.
            WaitFor(() => over == 1 && !g.Scen.Transitioning);
        }
        finally
        {
            TransitionControl.TransitionOver -= onOver;
        }
    }

    [Fact]
    public async Task ATransitionSkipsAParameterMissingFromTheTargetAndMovesTheRest()
    {
        await LungModelTests.Baseline(g);
        // The target holds only "(lung_model)" parameters and lacks c_left_s0_a1.
        var target = Model("Target").LungModelParameters.Where(p => p.Module == "(lung_model)" && p.VariableName != "c_left_s0_a1").ToList();
        target.Single(p => p.VariableName == "r_trachea_in").Value = "25";
        await g.Trans.ClearTransitions();
        await g.Trans.AddLungModelTransitions(target, 10);
        // Only the changed r_trachea_in moves, as Trachea and Trachea insp.; the missing parameter
        // is skipped without stopping the rest.
        Assert.Equal(new[] { "Trachea", "Trachea insp." }, g.Trans.Transitions.Select(t => t.Name).Order());
        await g.Trans.ClearTransitions();
    }

    [Fact]
    public async Task RandomizationDrawsEveryBreathWithinItsBounds_AndZeroAmplitudeEndsIt()
    {
        await LungModelTests.Baseline(g);
        await Breathing();
        await g.LungModelHandler.SetRandom("(lung_model)", "Compliance", 10);
        var compliance = Param("Compliance");
        // An amplitude of 10 around the baseline 40 gives bounds of 30 and 50.
        Assert.Equal((true, 30.0, 50.0), (compliance.Randomized, compliance.RandomMin, compliance.RandomMax));

        // The device gets the base value, then a new draw each breath.
        WaitFor(() => SentSince(0).Count >= 7, 5);
        // The first model sent after randomizing still carries the base value of 40.
        Assert.Equal(40, SentSince(0)[0].C, 3);
        var drawn = SentSince(1).Select(s => Math.Round(s.C, 3)).ToList();
        Assert.All(drawn, c => Assert.InRange(c, 30, 50));
        // More than three distinct values among the draws shows a new value is drawn each breath
        // rather than held.
        Assert.True(drawn.Distinct().Count() > 3);

        await g.LungModelHandler.SetRandom("(lung_model)", "Compliance", 0);
        Assert.False(compliance.Randomized);
        var breath = g.Helper.BreathFileNum;
        // Waits for the next breath, when the model returns to its base value.
        WaitFor(() => g.Helper.BreathFileNum != breath);
        Assert.Equal(40, SentSince(0)[^1].C, 3);
        Assert.Equal(40, Compliance(), 6);
    }

    [Theory]
    [InlineData("(lung_model)", "Trachea", 10, 3, 15)]        // clipped at the adult tracheal minimum
    [InlineData("(spont_breath)", "Effort", 10, 0, 15)]       // clipped at zero effort
    [InlineData("(spont_breath)", "Respiratory Rate", 50, 3, 55)] // clipped at both ends
    public async Task TheRandomRangeIsClippedToTheParametersLimits(string module, string name, double amplitude, double min, double max)
    {
        await LungModelTests.Baseline(g);
        await g.Rand.SetRandom(module, name, amplitude, 7);
        // Lung-model and spontaneous-breath parameters are kept in different lists, so the bounds
        // are read from whichever list holds the name.
        var (rmin, rmax) = module == "(lung_model)"
            ? (Param(name).RandomMin, Param(name).RandomMax)
            : (g.Spont.CurrentSpontBreath.SpontBreath.Single(p => p.Name == name).RandomMin, g.Spont.CurrentSpontBreath.SpontBreath.Single(p => p.Name == name).RandomMax);
        // For Trachea, 5 − 10 would reach −5 and is raised to the minimum of 3; for Effort, 5 − 10
        // is raised to 0.
        Assert.Equal((min, max), (rmin, rmax));
        // An amplitude of 0 ends the randomization so it does not carry into later tests.
        await g.Rand.SetRandom(module, name, 0);
    }

    [Fact]
    public async Task TheSameSeedReplaysTheSameDraws()
    {
        await LungModelTests.Baseline(g);
        await Breathing();
        var runs = new List<List<double>>();
        for (int run = 0; run < 2; run++)
        {
            var from = SentSince(0).Count;
            // Each run uses the same seed, and the amplitude is set back to 0 before the values
            // are taken.
            await g.Rand.SetRandom("(lung_model)", "Trachea", 10, 1234);
            WaitFor(() => SentSince(from).Count >= 6, 5);
            await g.Rand.SetRandom("(lung_model)", "Trachea", 0);
            runs.Add(SentSince(from).Take(6).Select(s => s.R).ToList());
        }
        Assert.True(runs[0].Distinct().Count() > 2);
        // The first six draws of both runs must match exactly.
        Assert.Equal(runs[0], runs[1]);
    }

    [Fact]
    public async Task RandomizingAnUnknownParameterIsLoggedAndChangesNothing()
    {
        await LungModelTests.Baseline(g);
        await g.Rand.SetRandom("(lung_model)", "No Such Parameter", 5);
        Assert.Empty(g.Rand.RandomizedLungModelParams);
        Assert.Single(g.Events("SendVR3")); // the client is still refreshed
    }

    [Fact]
    public async Task ATrendOnAnUnknownParameterFails_AndTheNextTrendStillStarts()
    {
        await LungModelTests.Baseline(g);
        // ThrowsAnyAsync accepts whatever exception type the handler raises.
        await Assert.ThrowsAnyAsync<Exception>(() => g.LungModelHandler.SetTrend("(lung_model)", "No Such Parameter", "2", "10", ((int)TrendType.LINEAR).ToString()));

        // The 2 s limit fails the test if the earlier failure left the next SetTrend unable to
        // complete.
        await g.LungModelHandler.SetTrend("(lung_model)", "Trachea", "2", "10", ((int)TrendType.LINEAR).ToString()).WaitAsync(TimeSpan.FromSeconds(2));
        Assert.Equal("Trachea", Assert.Single(g.Trend.Trends).Name);
        // The trend is removed so it does not run on into other tests.
        await g.Trend.RemoveAllTrends();
    }
}

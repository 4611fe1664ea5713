using System.Reflection;
using Xunit;
using AltaLor.Isl;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Devices;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

/// <summary>Trends and random draws step once per breath of the device's samples; transitions once per tick of their timer.</summary>
public class TrendTransitionRandomTests
{
    readonly SdkGraph g = Shared;

    static int _breath;

    /// <summary>The device hands over a sample of the next breath (as its Isl port's LungDataReceived does).</summary>
    static void Breath()
    {
        var sample = new LungData(new LungDataMessage { BreathCount = ++_breath, LoopTime = _breath * 8000 });
        typeof(Device).GetMethod("IslDevice_LungDataReceived", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(ASLControl.localDevice, new object?[] { null, new Isl.LungDataReceivedEventArgs(sample) });
    }

    double Compliance() => 1000 / Vr3("(lung_model)", "c_left_s0_a1") + 1000 / Vr3("(lung_model)", "c_right_s0_a1");

    LungModelData.LungModelParam Param(string name) => g.Lmc.CurrentLungModel.LungModel.Single(p => p.Name == name);

    [Fact]
    public async Task ATrendMovesItsParameterToTheTargetOverItsTime()
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetTrend("(lung_model)", "Trachea", "10", "25", ((int)TrendType.LINEAR).ToString());
        var trend = Assert.Single(g.Trend.Trends);

        var seen = new List<double>();
        foreach (var second in new[] { 0, 2.5, 5, 7.5, 10 })
        {
            trend.TrendStarted = DateTime.Now.AddSeconds(-second); // the trend's clock reads this many seconds
            Breath();
            seen.Add(Vr3("(lung_model)", "r_trachea_in"));
        }

        Assert.Equal(new double[] { 5, 10, 15, 20, 25 }, seen);
        WaitFor(() => g.Trend.Trends.Count == 0);
        Assert.False(Param("Trachea").Trending);
        Assert.Empty((List<TrendModel>)g.Events("SendTrends").Last().Data);
        Breath();
        Assert.Equal(25, Vr3("(lung_model)", "r_trachea_in"));
    }

    [Theory]
    [InlineData("5", TrendType.LINEAR, 500, 10, 2, 22, 90)]       // a target above the adult maximum ends at 90
    [InlineData("10", TrendType.EXPONENTIAL, 40, 2, 1, 20, 40)]  // 10 × 2^t
    public async Task TrendShapesAndTheCapOnTheTarget(string begin, TrendType type, double target, double time, double midSecond, double mid, double end)
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetParam("(lung_model)", "Trachea", begin);
        await g.LungModelHandler.AddTrend("(lung_model)", "Trachea", time, target, (int)type);
        var trend = Assert.Single(g.Trend.Trends);
        Assert.Equal(end, trend.EndValue);

        trend.TrendStarted = DateTime.Now.AddSeconds(-midSecond);
        Breath();
        Assert.Equal(mid, Vr3("(lung_model)", "r_trachea_in"));
        trend.TrendStarted = DateTime.Now.AddSeconds(-time);
        Breath();
        Assert.Equal(end, Vr3("(lung_model)", "r_trachea_in"));
        WaitFor(() => g.Trend.Trends.Count == 0);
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
                foreach (var t in g.Trans.Transitions) t.TransitionStarted = DateTime.Now.AddSeconds(-second);
                tick.Invoke(g.Trans, new object?[] { null });
                WaitFor(() => second < 10 || g.Trans.Transitions.Count == 0);
                seen.Add((Vr3("(lung_model)", "r_trachea_in"), Math.Round(Compliance(), 3), Vr3("(spont_breath)", "spont_insp_pressure")));
            }

            Assert.Equal(new[] { (5.0, 40.0, 5.0), (15.0, 30.0, 10.0), (25.0, 20.0, 15.0) }, seen);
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
        var target = Model("Target").LungModelParameters.Where(p => p.Module == "(lung_model)" && p.VariableName != "c_left_s0_a1").ToList();
        target.Single(p => p.VariableName == "r_trachea_in").Value = "25";
        await g.Trans.ClearTransitions();
        await g.Trans.AddLungModelTransitions(target, 10);
        Assert.Equal(new[] { "Trachea", "Trachea insp." }, g.Trans.Transitions.Select(t => t.Name).Order());
        await g.Trans.ClearTransitions();
    }

    [Fact]
    public async Task RandomizationDrawsEveryBreathWithinItsBounds_AndZeroAmplitudeEndsIt()
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetRandom("(lung_model)", "Compliance", 10);
        var compliance = Param("Compliance");
        Assert.Equal((true, 30.0, 50.0), (compliance.Randomized, compliance.RandomMin, compliance.RandomMax));

        var drawn = new List<double>();
        for (int i = 0; i < 20; i++)
        {
            Breath();
            drawn.Add(Math.Round(Compliance(), 6));
        }
        Assert.All(drawn, c => Assert.InRange(c, 30, 50));
        Assert.True(drawn.Distinct().Count() > 3);

        await g.LungModelHandler.SetRandom("(lung_model)", "Compliance", 0);
        Assert.False(compliance.Randomized);
        Assert.Equal(40, Compliance(), 6);
        Breath();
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
        var (rmin, rmax) = module == "(lung_model)"
            ? (Param(name).RandomMin, Param(name).RandomMax)
            : (g.Spont.CurrentSpontBreath.SpontBreath.Single(p => p.Name == name).RandomMin, g.Spont.CurrentSpontBreath.SpontBreath.Single(p => p.Name == name).RandomMax);
        Assert.Equal((min, max), (rmin, rmax));
        await g.Rand.SetRandom(module, name, 0);
    }

    [Fact]
    public async Task TheSameSeedReplaysTheSameDraws()
    {
        await LungModelTests.Baseline(g);
        var runs = new List<List<double>>();
        for (int run = 0; run < 2; run++)
        {
            await g.Rand.SetRandom("(lung_model)", "Trachea", 10, 1234);
            var drawn = new List<double>();
            for (int i = 0; i < 8; i++)
            {
                Breath();
                drawn.Add(Vr3("(lung_model)", "r_trachea_in"));
            }
            runs.Add(drawn);
            await g.Rand.SetRandom("(lung_model)", "Trachea", 0);
        }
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
}

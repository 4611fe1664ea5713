using Xunit;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Devices;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

public class TrendingControlTests : IClassFixture<GraphOnEmulator>, IDisposable
{
    readonly SdkGraph g = Shared;
    readonly List<double> _sentR = new();

    public TrendingControlTests(GraphOnEmulator device) => ASLControl.localDevice.OnLungModelChanged += Sent;

    public void Dispose()
    {
        ASLControl.localDevice.OnLungModelChanged -= Sent;
        g.AslHandler.StopSim().Wait();
    }

    void Sent(Device device, LungModel _) { lock (_sentR) _sentR.Add(device.iModel.RTracheaIn); }

    [Fact]
    public async Task AFallingExponentialTrendStepsDownEachBreathToItsTarget()
    {
        await LungModelTests.Baseline(g);
        await g.LungModelHandler.SetParam("(lung_model)", "Trachea", "40");
        await g.LungModelHandler.UpdateLungModel(5, 40, 5, 240);
        Assert.True(await g.AslHandler.StartSim());
        lock (_sentR) _sentR.Clear();

        await g.LungModelHandler.SetTrend("(lung_model)", "Trachea", "2", "10", ((int)TrendType.EXPONENTIAL).ToString());
        WaitFor(() => g.Trend.Trends.Count == 0, 5);

        List<double> sent;
        lock (_sentR) sent = _sentR.ToList();
        Assert.True(sent.Count(r => r > 10 && r < 40) >= 2, string.Join(" ", sent));
        Assert.Equal(10, sent[^1]);
        Assert.Equal(10, Vr3("(lung_model)", "r_trachea_in"));
    }

    [Fact]
    public async Task ATrendOnAnUnknownParameterFails_AndTheNextTrendStillStarts()
    {
        await LungModelTests.Baseline(g);
        await Assert.ThrowsAnyAsync<Exception>(() => g.LungModelHandler.SetTrend("(lung_model)", "No Such Parameter", "2", "10", ((int)TrendType.LINEAR).ToString()));

        await g.LungModelHandler.SetTrend("(lung_model)", "Trachea", "2", "10", ((int)TrendType.LINEAR).ToString()).WaitAsync(TimeSpan.FromSeconds(2));
        Assert.Equal("Trachea", Assert.Single(g.Trend.Trends).Name);
        await g.Trend.RemoveAllTrends();
    }
}

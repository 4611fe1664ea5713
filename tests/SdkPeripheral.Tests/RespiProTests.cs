/*
 * Tests the RespiPro peripheral against a LineDevice on the default port acting as the box, with a
 * Recorder capturing what is sent to the client. The first test checks that tongue, pneumothorax
 * and breath data each reach the box as one JSON line in the order given. It also checks that
 * initialising again reports the states that were set. The second checks that an address that does
 * not parse throws, and leaves the settings on default discovery with nothing announced.
 */
using Xunit;
using System.Text.Json;
using AltaLor.SDK.DataModels.ASLData;
using ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro;

namespace SdkPeripheral.Tests;

public class RespiProTests
{
    [Fact]
    public async Task Tongue_pneumothorax_and_chest_rise_reach_the_box_and_the_states_reported_follow()
    {
        using var box = new LineDevice(RespiProHelper.DefaultPort);
        using var recorder = new Recorder();
        var respiPro = Sdk.RespiProHandler;

        await Sdk.RpBoxControl.InitRespiProSettings();
        // Discovery is off and the address is loopback, so Connect reaches the LineDevice.
        await respiPro.UpdateSettings(false, "127.0.0.1");
        await respiPro.Connect();
        respiPro.ToggleTongue();
        respiPro.TogglePneumo(EPneumoSide.LeftLung);
        Sdk.RpBoxControl.UpdateBreathDataFromAsl(new ProcessedData { Chamber1Volume = 250, Chamber2Volume = 240, Chamber1Flow = 30, Chamber2Flow = 28 });

        Assert.True(JsonDocument.Parse(box.ReadLine()).RootElement.GetProperty("tongueInflated").GetBoolean());
        Assert.True(JsonDocument.Parse(box.ReadLine()).RootElement.GetProperty("pneumoInflated").GetBoolean());
        Assert.Equal(250, JsonDocument.Parse(box.ReadLine()).RootElement.GetProperty("chamber1Volume").GetDouble());

        await Sdk.RpBoxControl.InitRespiProSettings();
        Assert.Equal(ERpBoxAndManikinConnectionStatus.RpBoxConnected, recorder.Last("SendRpBoxAndManikinConnectionStatus").Data);
        Assert.True((bool)recorder.Last("SendTongueInflationStatus").Data);
        // The last two pneumothorax reports carry the side in Data2; keyed by side, they show only
        // the left lung inflated.
        var pneumo = recorder.Calls("SendPneumoInflationStatus").TakeLast(2).ToDictionary(e => (EPneumoSide)e.Data2, e => (bool)e.Data);
        Assert.Equal(new Dictionary<EPneumoSide, bool> { [EPneumoSide.LeftLung] = true, [EPneumoSide.RightLung] = false }, pneumo);

        await respiPro.DisConnect();
    }

    [Fact]
    public async Task A_box_address_that_does_not_parse_falls_back_to_discovery_unannounced()
    {
        await Sdk.RpBoxControl.InitRespiProSettings();
        await Sdk.RespiProHandler.UpdateSettings(false, "127.0.0.1");
        // The recorder starts after the good settings are applied, so only calls made by the
        // failing update are counted.
        using var recorder = new Recorder();

        await Assert.ThrowsAsync<FormatException>(() => Sdk.RespiProHandler.UpdateSettings(false, "box.local"));

        Assert.True(Sdk.RpBoxControl.ConnectionSettings.UseDefaultDiscovery);
        Assert.Null(Sdk.RpBoxControl.ConnectionSettings.PmIpAddress);
        Assert.Empty(recorder.Calls("SendRespiProConnectionSettings"));
    }
}

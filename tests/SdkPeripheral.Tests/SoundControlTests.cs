using Xunit;
using System.Net;
using AltaLor.RespiScopeLib;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using AltaLor.SDK.Sound;
using AltaLor.SDK.Sounds;

namespace SdkPeripheral.Tests;

public class SoundControlTests
{
    [Fact]
    public async Task A_new_breath_rate_reaches_the_connected_scope()
    {
        using var scope = new LineDevice(14046);
        using var recorder = new Recorder();
        var sound = new SoundControl();
        var breathRateUpdated = (Action<double>)recorder.Last("BreathRateUpdated").Data;

        Assert.True(await sound.Connect(IPAddress.Loopback));
        scope.ReadLine();
        breathRateUpdated(20);

        Assert.Equal(20, Playlist.DeserializeFromJson(scope.ReadLine()).BreathRate);
        await sound.Disconnect(IPAddress.Loopback);
    }

    [Fact]
    public void Refreshed_local_sound_options_carry_the_loaded_sounds()
    {
        using var recorder = new Recorder();
        var loaded = SoundHandler.localSounds;
        SoundHandler.localSounds = new List<LocalSounds> { new() { SoundId = Guid.NewGuid(), AuscultationId = (int)AuscultationLocation.Trachea, Name = "stridor" } };
        try
        {
            Sdk.SoundHandler.RefreshLocalSoundOptions();

            var options = (Dictionary<string, LocalLocationSounds>)recorder.Last("SendLocalSoundOptions").Data;
            Assert.Equal("stridor", options[AuscultationLocation.Trachea.UserFriendlyString()].AvailableSounds.Single().Name);
        }
        finally
        {
            SoundHandler.localSounds = loaded;
        }
    }
}

using Xunit;
using AltaLor.RespiScopeLib;
using AltaLor.SDK.Sounds;

namespace SdkPeripheral.Tests;

public class SoundTests
{
    [Fact]
    public async Task The_playlist_goes_to_the_scope_and_the_local_playlist_to_the_listeners()
    {
        // Connecting sends the whole playlist first; its breath rate is 15.
        using var scope = new LineDevice(14046);
        using var recorder = new Recorder();
        var sound = Sdk.SoundHandler;

        Assert.True(await sound.ConnectScope("127.0.0.1"));
        Assert.True(sound.IsScopeConnected());
        Assert.Equal(15, Playlist.DeserializeFromJson(scope.ReadLine()).BreathRate);

        Assert.True(await sound.UpdateRespiscopePlaylist(AuscultationLocation.RightLungUpper, "normal", mute: false, volume: 40));
        PlaylistEntry entry = Playlist.DeserializeFromJson(scope.ReadLine()).Entry(AuscultationLocation.RightLungUpper);
        // "normal" is sent as sound index 1, along with the mute flag and volume given.
        Assert.Equal((1, false, 40), (entry.SoundIndex, entry.Mute, entry.Volume));

        var breathSound = Guid.NewGuid();
        Assert.True(await sound.UpdateLocalSound(AuscultationLocation.Trachea, breathSound));
        // Local sounds are not sent to the scope; the listeners get the local playlist with the
        // sound's id.
        Assert.Equal(breathSound, ((LocalPlaylist)recorder.Last("SendLocalPlaylist").Data).Entry(AuscultationLocation.Trachea).SoundId);

        Assert.True(await sound.DisconnectScope());
        Assert.False((bool)recorder.Last("SendRespiScopeConnectionStatus").Data);
    }

    [Fact]
    public async Task A_scope_address_that_is_no_ip_address_is_refused()
    {
        using var recorder = new Recorder();
        // A host name is refused before any connection status is announced.
        Assert.False(await Sdk.SoundHandler.ConnectScope("scope-1"));
        Assert.Empty(recorder.Calls("SendRespiScopeConnectionStatus"));
    }
}

/*
 * Exercises the sound handler against a line-based device on port 14046 and a Recorder that
 * captures the SDK's named outbound calls. Connecting sends a full playlist line first, so each
 * test reads that line before reading the one caused by the update under test. Scope playlist
 * changes arrive as JSON lines on the device, while local sound changes and connection status are
 * checked through the Recorder.
 */
using Xunit;
using AltaLor.RespiScopeLib;
using AltaLor.SDK.Sounds;
using System.Net;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using AltaLor.SDK.Sound;

namespace SdkPeripheral.Tests;

public class SoundTests
{
    [Fact]
    public async Task The_playlist_goes_to_the_scope_and_the_local_playlist_to_the_listeners()
    {
        // Created before the first call so the device is already listening when ConnectScope runs
        // and the Recorder catches every message.
        using var scope = new LineDevice(14046);
        using var recorder = new Recorder();
        var sound = Sdk.SoundHandler;

        Assert.True(await sound.ConnectScope("127.0.0.1"));
        Assert.True(sound.IsScopeConnected());
        // The first line after connecting is the whole playlist, carrying a breath rate of 15.
        Assert.Equal(15, Playlist.DeserializeFromJson(scope.ReadLine()).BreathRate);

        // The sound name "normal" is expected to reach the scope as sound index 1, with the mute
        // flag and volume 40 passed through unchanged.
        Assert.True(await sound.UpdateRespiscopePlaylist(AuscultationLocation.RightLungUpper, "normal", mute: false, volume: 40));
        PlaylistEntry entry = Playlist.DeserializeFromJson(scope.ReadLine()).Entry(AuscultationLocation.RightLungUpper);
        Assert.Equal((1, false, 40), (entry.SoundIndex, entry.Mute, entry.Volume));

        var breathSound = Guid.NewGuid();
        Assert.True(await sound.UpdateLocalSound(AuscultationLocation.Trachea, breathSound));
        // The local sound is checked in the LocalPlaylist handed to SendLocalPlaylist rather than
        // on the scope line.
        Assert.Equal(breathSound, ((LocalPlaylist)recorder.Last("SendLocalPlaylist").Data).Entry(AuscultationLocation.Trachea).SoundId);

        Assert.True(await sound.DisconnectScope());
        Assert.False((bool)recorder.Last("SendRespiScopeConnectionStatus").Data);
    }

    [Fact]
    public async Task A_scope_address_that_is_no_ip_address_is_refused()
    {
        using var recorder = new Recorder();
        // "scope-1" does not parse as an IP address, so the refusal comes before any connection
        // status is sent.
        Assert.False(await Sdk.SoundHandler.ConnectScope("scope-1"));
        Assert.Empty(recorder.Calls("SendRespiScopeConnectionStatus"));
    }

    [Fact]
    public async Task A_new_breath_rate_reaches_the_connected_scope()
    {
        using var scope = new LineDevice(14046);
        using var recorder = new Recorder();
        var sound = new SoundControl();
        // Constructing SoundControl registers a breath-rate callback, which the Recorder captures
        // so the test can invoke it directly.
        var breathRateUpdated = (Action<double>)recorder.Last("BreathRateUpdated").Data;

        Assert.True(await sound.Connect(IPAddress.Loopback));
        // Discards the playlist line sent on connect so the next read is the one caused by the
        // breath-rate change.
        scope.ReadLine();
        breathRateUpdated(20);

        Assert.Equal(20, Playlist.DeserializeFromJson(scope.ReadLine()).BreathRate);
        await sound.Disconnect(IPAddress.Loopback);
    }

    [Fact]
    public void Refreshed_local_sound_options_carry_the_loaded_sounds()
    {
        using var recorder = new Recorder();
        // The shared static list is swapped for a single sound and restored in finally, so other
        // tests still see the loaded sounds.
        var loaded = SoundHandler.localSounds;
        SoundHandler.localSounds = new List<LocalSounds> { new() { SoundId = Guid.NewGuid(), AuscultationId = (int)AuscultationLocation.Trachea, Name = "stridor" } };
        try
        {
            Sdk.SoundHandler.RefreshLocalSoundOptions();

            var options = (Dictionary<string, LocalLocationSounds>)recorder.Last("SendLocalSoundOptions").Data;
            // Options are keyed by the location's UserFriendlyString, not by its enum value.
            Assert.Equal("stridor", options[AuscultationLocation.Trachea.UserFriendlyString()].AvailableSounds.Single().Name);
        }
        finally
        {
            SoundHandler.localSounds = loaded;
        }
    }
}

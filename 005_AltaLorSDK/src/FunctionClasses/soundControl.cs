/*
 * Keeps two sound playlists for a simulation, one sent to a RespiScope device over the network and
 * one for locally played sounds, along with the sound choices offered at each auscultation
 * location. Updates arrive as JSON or as single-location edits. Each applied change is pushed to
 * the device when connected, then broadcast through the static OnDataReceived event under a hub
 * method name. While a simulation is running outside INIT mode, both playlists are also copied
 * into DTOs and raised through StoreSoundsData. A ten-second timer, started by Connect, reports
 * the device's connection status until the connection drops.
 */
using AltaLor.RespiScopeLib;
using AltaLor.SDK.DTO;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Sound;
using AltaLor.SDK.Sounds;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;


namespace AltaLor.SDK.FunctionClasses
{
    public class SoundControl
    {
        /// <summary>
        /// Carries snapshots of both playlists, built as DTOs at the moment of the change, to
        /// StoreSoundsData subscribers.
        /// </summary>
        public class StoreSoundDataEventArgs
        {
            public LocalPlaylistDTO localPlaylist;
            public RespiScopePlaylistDTO respiScopePlaylist;
            public StoreSoundDataEventArgs(LocalPlaylistDTO local, RespiScopePlaylistDTO respiscope)
            {
                localPlaylist = local;
                respiScopePlaylist = respiscope;
            }
        }

        /// <summary>
        /// Static, so a subscriber receives stored snapshots from every SoundControl instance.
        /// </summary>
        public static event EventHandler<StoreSoundDataEventArgs> StoreSoundsData;
        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;

        public List<LocalSounds> _localSounds;
        /// <summary>
        /// Raises StoreSoundsData with this instance as sender; with no subscribers nothing
        /// happens, although callers have already built both DTOs.
        /// </summary>
        private void OnStoreSoundData(LocalPlaylistDTO local, RespiScopePlaylistDTO respiscope)
        {
            if (StoreSoundsData != null)
            {
                StoreSoundsData(this, new StoreSoundDataEventArgs(local, respiscope));
            }
        }

        public RespiScope Scope { get; set; }
        public Playlist CurrentRespiScopePlaylist { get; set; }

        public LocalPlaylist CurrentLocalPlaylist { get; set; }

        public Dictionary<string, RespiScopeLocationSounds> RespiScopeSoundOptions { get; set; }

        public List<RespiScopeIps> ScopeList { get; set; }

        private System.Timers.Timer _connectionCheckTimer;

        public SoundControl()
        {
            Scope = new RespiScope();
            CurrentRespiScopePlaylist = new Playlist();
            ScopeList = new List<RespiScopeIps>();
            _localSounds = new List<LocalSounds>();


            RespiScopeSoundOptions = new Dictionary<string, RespiScopeLocationSounds>();
            // Replacing the static dictionary discards options built by any earlier instance
            // before the loop below refills it.
            SoundHandler.LocalSoundOptions = new Dictionary<string, LocalLocationSounds>();

            // Local options are built in the loop below only if SoundHandler.localSounds is
            // non-null by then; otherwise they stay empty until UpdateLocalSoundOptions runs.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { CallType = "DbApiCall", MethodName = "GetAllRespiScopeIps" });
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs {CallType = "DbApiCall", MethodName = "GetAllLocalSounds"});

            // Keys are each location's friendly string, and Dictionary.Add throws on a repeated
            // key, so friendly strings must be unique across the enum.
            foreach (AuscultationLocation al in Enum.GetValues(typeof(AuscultationLocation)))
            {
                // Lung locations get their sound list for breath rate 6, the same value as
                // UpdateBreathRate's lower bound, until a breath-rate update rebuilds them; other
                // locations use a fixed list per location.
                if (al.UserFriendlyString().Contains("Lung"))
                {
                    RespiScopeSoundOptions.Add(al.UserFriendlyString(), new RespiScopeLocationSounds
                    {
                        LocationId = (int)al,
                        AvailableSounds = SoundIDList.GetLungSoundIDs(SoundIDList.MapLungLocation(al), 6),
                    });
                }
                else
                {
                    RespiScopeSoundOptions.Add(al.UserFriendlyString(), new RespiScopeLocationSounds
                    {
                        LocationId = (int)al,
                        AvailableSounds = SoundIDList.GetSoundsByLocation(al),
                    });
                }

                if (SoundHandler.localSounds != null)
                {
                    SoundHandler.LocalSoundOptions.Add(al.UserFriendlyString(), new LocalLocationSounds(al,  SoundHandler.localSounds.Where(x => x.AuscultationId == (int)al).ToList()));
                }
            }

            CurrentLocalPlaylist = new LocalPlaylist();
            // Hands UpdateBreathRate to the receiver as an Action<double>, so whoever handles
            // BreathRateUpdated can push new rates into this instance.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = new Action<double>(UpdateBreathRate), CallType = "DbApiCall", MethodName = "BreathRateUpdated" });

            // Fires every 10000 ms and repeats, but stays disabled until Connect succeeds.
            _connectionCheckTimer = new System.Timers.Timer(10000);
            _connectionCheckTimer.Elapsed += CheckScopeConnection;
            _connectionCheckTimer.AutoReset = true;
            _connectionCheckTimer.Enabled = false;
        }

        /// <summary>
        /// Rebuilds each location's local options from the shared sound list, keeping sounds whose
        /// AuscultationId equals the location's enum value; a location with no match gets an empty
        /// list. If the list is null, the previous options are kept.
        /// </summary>
        public void UpdateLocalSoundOptions()
        {
            if(SoundHandler.localSounds != null)
            {
                SoundHandler.LocalSoundOptions.Clear();

                foreach (AuscultationLocation al in Enum.GetValues(typeof(AuscultationLocation)))
                {
                    SoundHandler.LocalSoundOptions.Add(al.UserFriendlyString(), new LocalLocationSounds(al, SoundHandler.localSounds.Where(x => x.AuscultationId == (int)al).ToList()));
                }
            }
            
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so this runs alongside other
        /// calls. Each tick reports the status, and the first tick that sees the device
        /// disconnected stops the timer, so reporting ends until Connect starts it again.
        /// </summary>
        private void CheckScopeConnection(object sender, ElapsedEventArgs e)
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = Scope.Connected, CallType = "HubCall", MethodName = "SendRespiScopeConnectionStatus" });
            if (!Scope.Connected)
            {
                _connectionCheckTimer.Stop();
            }
        }

        public void RefreshScopeList()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { CallType = "DbApiCall", MethodName = "GetAllRespiScopeIps" });
        }

        public void RefreshLocalSoundOptions()
        {
            // Rebuilds the options from the loaded sounds before sending them.
            UpdateLocalSoundOptions();
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = SoundHandler.LocalSoundOptions, CallType = "HubCall", MethodName = "SendLocalSoundOptions" });
        }

        /// <summary>
        /// The playlist is replaced only after deserialization succeeds, so bad JSON leaves the
        /// current one in place; any exception is written to the console and not rethrown.
        /// </summary>
        public void UpdateRespiScopePlaylist(string newPlaylist)
        {
            try
            {
                Playlist NewRespiScopePlaylist = Playlist.DeserializeFromJson(newPlaylist);
                CurrentRespiScopePlaylist = NewRespiScopePlaylist;
                if (Scope.Connected)
                {
                    Scope.SendPlaylist(CurrentRespiScopePlaylist);
                }
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = CurrentRespiScopePlaylist, CallType = "HubCall", MethodName = "SendRespiScopePlaylist" });
                // Snapshots are stored only while simulating and not in INIT mode, so edits made
                // during setup are not recorded.
                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING && ASLControl.Mode != ASLControl.AslRunMode.INIT)
                {
                    OnStoreSoundData(new LocalPlaylistDTO(CurrentLocalPlaylist), new RespiScopePlaylistDTO(CurrentRespiScopePlaylist));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro updating RespiScope playlist " + ex);
            }
        }

        /// <summary>
        /// Same flow as UpdateRespiScopePlaylist without the device push, because the local
        /// playlist is never sent to the device.
        /// </summary>
        public void UpdateLocalPLaylist(string newPlaylist)
        {
            try
            {
                LocalPlaylist localPlaylist = LocalPlaylist.DeserializeFromJson(newPlaylist);
                CurrentLocalPlaylist = localPlaylist;
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = CurrentLocalPlaylist, CallType = "HubCall", MethodName = "SendLocalPlaylist" });

                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING && ASLControl.Mode != ASLControl.AslRunMode.INIT)
                {
                    OnStoreSoundData(new LocalPlaylistDTO(CurrentLocalPlaylist), new RespiScopePlaylistDTO(CurrentRespiScopePlaylist));
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating RespiScope playlist " + ex);
            }
        }

        /// <summary>
        /// Completes synchronously. If the device still reports connected after Disconnect, this
        /// returns false without broadcasting. The timer is not stopped here; it stops itself on
        /// its next tick once it sees the device disconnected.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            Scope.Disconnect();
            if (Scope.Connected)
            {
                return false;
            }
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = Scope.Connected, CallType = "HubCall", MethodName = "SendRespiScopeConnectionStatus" });
            return true;
        }

        public async Task<bool> Connect(IPAddress ip)
        {
            // Port 14046 is fixed, and the status is broadcast whether or not the connection
            // succeeded.
            Scope.Connect(ip.ToString(), 14046, true);
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = Scope.Connected, CallType = "HubCall", MethodName = "SendRespiScopeConnectionStatus" });
            if (Scope.Connected)
            {
                // Sends the current playlist right after connecting so the device matches any
                // state edited while it was offline.
                Scope.SendPlaylist(CurrentRespiScopePlaylist);
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = CurrentRespiScopePlaylist, CallType = "HubCall", MethodName = "SendRespiScopePlaylist" });
                _connectionCheckTimer.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false without acting when already disconnected; unlike the parameterless
        /// overload, it stops the timer directly and broadcasts no status.
        /// </summary>
        public async Task<bool> Disconnect(IPAddress ip)
        {
            if (Scope.Connected)
            {
                Scope.Disconnect();
                _connectionCheckTimer.Stop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to nearest with ties to even, then the rate is clamped to 6..60.
        /// For example, 72.4 becomes 72 then 60, 4.6 becomes 5 then 6, and 12.5 becomes 12.
        /// </summary>
        private void UpdateBreathRate(double newRate)
        {
            int breathrate = Convert.ToInt32(newRate);
            if(breathrate > 60)
            {
                breathrate = 60;
            }
            else if(breathrate < 6)
            {
                breathrate = 6;
            }

            try
            {
                // The playlist is resent to the device only when the clamped rate differs, but the
                // lung options below are rebuilt on every call.
                if (CurrentRespiScopePlaylist.BreathRate != breathrate)
                {
                    CurrentRespiScopePlaylist.BreathRate = breathrate;
                    if (Scope.Connected)
                    {
                        Scope.SendPlaylist(CurrentRespiScopePlaylist);
                    }
                }

                // These four keys must exist in RespiScopeSoundOptions; a missing one throws
                // KeyNotFoundException, which is caught below and skips the broadcast.
                RespiScopeSoundOptions["Right Lung Upper"].AvailableSounds = SoundIDList.GetLungSoundIDs(SoundIDList.LungLocation.RightUpper, breathrate);
                RespiScopeSoundOptions["Right Lung Lower"].AvailableSounds = SoundIDList.GetLungSoundIDs(SoundIDList.LungLocation.RightLower, breathrate);
                RespiScopeSoundOptions["Left Lung Upper"].AvailableSounds = SoundIDList.GetLungSoundIDs(SoundIDList.LungLocation.LeftUpper, breathrate);
                RespiScopeSoundOptions["Left Lung Lower"].AvailableSounds = SoundIDList.GetLungSoundIDs(SoundIDList.LungLocation.LeftLower, breathrate);

                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = RespiScopeSoundOptions, CallType = "HubCall", MethodName = "SendRespiScopeSoundOptions" });

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating RespiScope rate " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Any optional argument left null keeps that field of the location's entry unchanged, so
        /// one call can set sound, mute and volume together or separately.
        /// </summary>
        public async Task<bool> UpdateRespiScopeSound(AuscultationLocation location, string sound = null, bool? mute = null, int? volume = null)
        {
            try
            {
                if (sound != null)
                {
                    // The sound name is matched case-insensitively within the location's current
                    // options, and the resulting index is what the device receives.
                    int newIndex = RespiScopeSoundOptions[location.UserFriendlyString()].AvailableSounds.FindSoundIndex(sound, StringComparison.OrdinalIgnoreCase);
                    CurrentRespiScopePlaylist.Entry(location).SoundIndex = newIndex;
                }
                if (mute.HasValue)
                {
                    CurrentRespiScopePlaylist.Entry(location).Mute = mute.Value;
                }
                if (volume.HasValue)
                {
                    CurrentRespiScopePlaylist.Entry(location).Volume = volume.Value;
                }

                if (Scope.Connected)
                {
                    bool success = Scope.SendPlaylist(CurrentRespiScopePlaylist);
                    // A failed send returns false after the local entry has already changed, and
                    // skips both the broadcast and the snapshot.
                    if (!success)
                    {
                        return false;
                    }
                }

                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = CurrentRespiScopePlaylist, CallType = "HubCall", MethodName = "SendRespiScopePlaylist" });

                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING && ASLControl.Mode != ASLControl.AslRunMode.INIT)
                {
                    OnStoreSoundData(new LocalPlaylistDTO(CurrentLocalPlaylist), new RespiScopePlaylistDTO(CurrentRespiScopePlaylist));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an unknown location key, yields false, and changes
                // already made to the entry are kept.
                return false;
            }

        }

        /// <summary>
        /// Sets the location's sound by Guid, broadcasts the local playlist and stores snapshots
        /// while simulating; any exception yields false with nothing logged.
        /// </summary>
        public async Task<bool> UpdateLocalSound(AuscultationLocation location, Guid sound)
        {
            try
            {
                CurrentLocalPlaylist.Entry(location).SoundId = sound;
                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = CurrentLocalPlaylist, CallType = "HubCall", MethodName = "SendLocalPlaylist" });

                if (ASLControl.State == ASLControl.AslStateEnum.SIMULATING && ASLControl.Mode != ASLControl.AslRunMode.INIT)
                {
                    OnStoreSoundData(new LocalPlaylistDTO(CurrentLocalPlaylist), new RespiScopePlaylistDTO(CurrentRespiScopePlaylist));
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}

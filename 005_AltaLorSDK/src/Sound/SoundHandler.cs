/*
 * Wraps a SoundControl for stethoscope and auscultation sound work. FindScopes lists the drive
 * names found by ScopeConfiguration.LocateScopes. The other methods pass connect, disconnect,
 * playlist and refresh requests to the control and return its bool result after awaiting it.
 * ConnectScope is the only method that checks its input and catches exceptions: an IP string that
 * does not parse, or a Connect call that throws, becomes false plus a console message.
 */
using AltaLor.RespiScopeLib;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using AltaLor.SDK.Sounds;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace AltaLor.SDK.Sound
{
    public class SoundHandler
    {
        public readonly SoundControl _soundControl;
        public static List<RespiScopeIps> ScopeList;
        public static List<LocalSounds> localSounds;
        public static Dictionary<string, LocalLocationSounds> LocalSoundOptions { get; set; }

        public SoundHandler(SoundControl soundControl)
        {
            _soundControl = soundControl;
        }

        public static List<string> FindScopes()
        {
            var scopeStatusList = new List<string>();
            DriveInfo[] scopeConnections = ScopeConfiguration.LocateScopes();

            // Each drive adds its Name, so the order follows what LocateScopes returns; when it
            // finds no drives the list is empty.
            foreach (DriveInfo scopeConnection in scopeConnections)
            {
                scopeStatusList.Add(scopeConnection.Name);
            }

            return scopeStatusList;
        }
        public async Task<bool> ConnectScope(string ip)
        {
            // Parsing comes first, so Connect only ever receives a parsed IPAddress; a string that
            // fails to parse goes to the else branch and returns false without contacting
            // anything.
            bool success = IPAddress.TryParse(ip, out IPAddress ipAddress);
            if (success)
            {
                try
                {
                    // Any exception thrown by Connect is caught below and reported as false, so a
                    // caller sees the same result for a thrown error as for a refused connection.
                    var connectScope = await _soundControl.Connect(ipAddress);
                    return connectScope;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error connecting to scope at IP address: " + ip, ex);
                    return false;
                }
            }
            else
            {
                Console.WriteLine("Error reading IP address " + ip);
                return false;
            }
        }

        public async Task<bool> DisconnectScope()
        {
            var success = await _soundControl.Disconnect();
            return success;
        }

        public async Task<bool> UpdateLocalSound(AuscultationLocation location, Guid sound)
        {
            return await _soundControl.UpdateLocalSound(location, sound);
        }

        /// <summary>
        /// A null sound, mute or volume is passed to UpdateRespiScopeSound unchanged; what null
        /// means there is decided by the control.
        /// </summary>
        public async Task<bool> UpdateRespiscopePlaylist(AuscultationLocation location, string? sound = null, bool? mute = null, int? volume = null)
        {
            var success = await _soundControl.UpdateRespiScopeSound(location, sound, mute, volume);
            return success;
        }
        /// <summary>
        /// Makes the same control call as UpdateLocalSound.
        /// </summary>
        public async Task<bool> UpdateLocalPlaylist(AuscultationLocation location, Guid sound)
        {
            var success = await _soundControl.UpdateLocalSound(location, sound);
            return success;
        }

        public void RefreshScopeList()
        {
            _soundControl.RefreshScopeList();
        }
        public void RefreshLocalSoundOptions()
        {
            // The null-conditional call turns this into a no-op when the control is null, unlike
            // RefreshScopeList.
            _soundControl?.RefreshLocalSoundOptions();
        }

        public bool IsScopeConnected()
        {
            return _soundControl.Scope.Connected;
        }

        public Dictionary<string, RespiScopeLocationSounds> GetRespiScopeSoundOptions()
        {
            return _soundControl.RespiScopeSoundOptions;
        }
    }
}

/*
 * Holds the active user and that user's settings, and exposes selected settings as properties that
 * read and write the shared UserSettings object. Construction raises the static OnDataReceived
 * event with a GetUsers request. SetUser must then supply a user list, or CurrentSettings must be
 * assigned, before the settings-backed properties are read, because _currentSettings stays null
 * until then. Changes to the manikin flag and to the palette are announced through events.
 */
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Timers;

namespace AltaLor.SDK.FunctionClasses
{
    public class SettingsControl
    {
        /// <summary>
        /// Underlying ushort values start at 0 and follow declaration order, so ATPD is 4.
        /// </summary>
        public enum ConditionsEnum : ushort { BTPS = 0, STPD, SPD_T20, AM, ATPD };

        public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);

        /// <summary>
        /// Static, so subscribers hear changes from every instance; the setter passes null
        /// EventArgs, so handlers must not read the args.
        /// </summary>
        public static event EventHandler ManikinConnectedChanged;
        public event EventHandler PaletteChanged;
        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;

        private bool _manikinConnected;
        private ushort _volumeConversionSetting;
        private Palettes _currentPalette;
        private UserSettings _currentSettings;
        private Users _currentUser;

        public bool ManikinConnected
        {
            get { return _currentSettings.ManikinConnected; }
            set
            {
                _currentSettings.ManikinConnected = value;
                ManikinConnectedChanged?.Invoke(this, null);
            }
        }

        public ushort VolumeConversionSetting
        {
            // Returns the stored setting, not _volumeConversionSetting; the setter writes both.
            get { return (ushort)_currentSettings.VolumeConversionSetting; }
            set
            {
                _volumeConversionSetting = value;
                _currentSettings.VolumeConversionSetting = value;
            }
        }

        public Palettes CurrentPalette
        {
            // The getter reads the settings palette; the setter writes it and _currentPalette
            // before the event fires.
            get { return _currentSettings.Palette; }
            set
            {
                _currentPalette = value;
                _currentSettings.Palette = value;
                PaletteChanged?.Invoke(this, null);
            }
        }

        public UserSettings CurrentSettings
        {
            get { return _currentSettings; }
            set { _currentSettings = value; }
        }

        public Users CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        public SettingsControl()
        {
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { CallType = "DbApiCall", MethodName = "GetUsers" });
        }

        /// <summary>
        /// Selects the first user whose Username equals the fixed name; a null list or no match
        /// leaves user and settings unchanged. The volume value is cast to ushort when copied, and
        /// the private fields mirror the settings only as they were at selection time.
        /// </summary>
        public void SetUser(List<Users> users)
        {
            if (users != null && users.Any(u => u.Username == "AltaLor"))
            {
                _currentUser = users.First(u => u.Username == "AltaLor");
                _currentSettings = _currentUser.UserSettings;
                _volumeConversionSetting = (ushort)_currentSettings.VolumeConversionSetting;
                _manikinConnected = _currentSettings.ManikinConnected;
            }
        }
       
    }
}

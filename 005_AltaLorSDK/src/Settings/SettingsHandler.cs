/*
 * Thin front for a SettingsControl. It records the manikin connection flag, passes a user list
 * through to the control, and reads or changes the volume conversion setting. A change is
 * announced through a static event, so a subscriber hears changes made by any SettingsHandler
 * instance.
 */
using System.Collections.Generic;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.Settings
{
    public class SettingsHandler
    {
        public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);
        public static event DataReceivedEvent OnDataReceived;
       
        public readonly SettingsControl _settingsControl;
        public SettingsHandler(SettingsControl settingsControl)
        {
            _settingsControl = settingsControl;
        }

        /// <summary>
        /// Returns the same settings object the control holds, after the connection flag has been
        /// set on the control.
        /// </summary>
        public UserSettings UpdateManikinConnection(bool connected)
        {
            _settingsControl.ManikinConnected = connected;
            return _settingsControl.CurrentSettings;
        }

        public void SetVolumeConversion(Settings.ConditionsEnum conversionSetting)
        {
            _settingsControl.CurrentSettings.VolumeConversionSetting = (ushort)conversionSetting;

            // Raised only when there are subscribers. The payload carries the whole current
            // settings object and a name made by casting the control's own VolumeConversionSetting
            // to SettingsControl.ConditionsEnum.
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
            {
                Data = _settingsControl.CurrentSettings,
                VolumeConversionSetting = ((SettingsControl.ConditionsEnum)_settingsControl.VolumeConversionSetting).ToString(),
                CallType = "DbApiCall",
                MethodName = "UpdateUserSettings"
            });
        }
        public void SetUser(List<Users> users)
        {
            _settingsControl.SetUser(users);
        }

        public ushort GetVolumeConversionSetting()
        {
            return _settingsControl.VolumeConversionSetting;
        }
    }
}

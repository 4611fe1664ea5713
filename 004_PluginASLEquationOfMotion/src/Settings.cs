/*
 * Keeps display settings in static fields. DisplayRate and WindowLenght setters also write the new
 * value to the exe's appSettings.
 */
using System.Configuration;
using System.Globalization;

namespace Plugin_ASLEquationOfMotion
{
    static class Settings
    {
        static byte _updateCount;
        static ushort _displayRate;
        static byte _windowLength;

        public static ushort DisplayRate
        {
            get { return _displayRate; }
            set
            {
                _displayRate = value;
                UpdateValue("DisplayRate", value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Returns the count that Read computed. Setting DisplayRate later does not recompute it.
        /// </summary>
        public static ushort UpdateRate => _updateCount;

        public static byte WindowLenght
        {
            get { return _windowLength; }
            set
            {
                _windowLength = value;
                UpdateValue("WindowLenght", value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Assigns fixed values instead of loading them from configuration, and always returns
        /// true.
        /// </summary>
        public static bool Read()
        {
            _displayRate = 32;
            // 32 / 25 = 1.28, which rounds to 1.
            _updateCount = (byte)System.Math.Round((double)_displayRate / 25);
            _windowLength = 20;
            return true;
        }
        public static bool UpdateValue(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in appSettings, because the indexer yields null for an
            // unknown key and the assignment then throws.
            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            // Reloads the section so later reads through ConfigurationManager see the saved value
            // rather than the cached one.
            ConfigurationManager.RefreshSection("appSettings");
            return true;
        }
    }
}

using System;


namespace AltaLor.SDK.Settings
{
    public class Settings
    {
        //This defines how nitrogen or O2 % is handled in the display and computations
        [Serializable] //define as being serializable so that SAVE / LOAD of data structure works smoothly
        public enum ConditionsEnum : ushort
        {
            /// <summary>
            /// Also the value 0, which a default ushort setting maps to.
            /// </summary>
            BTPS = 0, //Body Temperature and Pressure Standard, i.e. mmHg-cc at 37 deg C and 760 mmHg total pressure, 47 mmHg H2O water vapor pressure onFile
            STPD = 1, //Standard Temperature and Pressure Saturated (mmHg-cc at 0 deg C and 760 mmHg total pressure, corrected for water vapor pressure assuming 100% humidity)
            SPD_T20 = 2, //Same as STPD except assumes 20 degrees Celsius instead of 0 deg Centigrade 
            AM = 3, //Ambient conditions, determined by barometer and temperature conditions at program start
            ATPD = 4, // Ambient and Temperature Pressure Dry, displayed volume is corrected to ambient barometric pressure and temperature a/t dry gas
        }

        //This RawAnalogEnum Myst match the enum in ManikinManager for reliable collection of data.
        //This list may have to be different for each different model of patient-sim  
        [Serializable] //define as being serializable so that SAVE / LOAD of data structure works smoothly
        public enum RawAnalogEnum : ushort
        {
            O2 = 0,
            BAROMETRIC_PRESSURE = 1,
            AMBIENT_TEMPERATURE = 2,
            U_REF = 3,
            PISTON_TEMPERATURE_SETTING = 4,
            AUX_1 = 5,
            AUX_2 = 6
        }

        /// <summary>
        /// Enumerates the different types of raw data that can be collected.
        /// </summary>
        [Serializable]
        public enum RawEnum
        {
            TIME = 0,
            AIRWAYPRESSURE = 1,
            MUSCLEPRESSURE = 2,
            TRACHEALPRESSURE = 3,
            CHAMBER1VOLUME = 4,
            CHAMBER2VOLUME = 5,
            TOTALVOLUME = 6,
            CHAMBER1PRESSURE = 7,
            CHAMBER2PRESSURE = 8,
            BREATHFILENUMBER = 9,
            TIDALVOLUME = 10,
            AUX1 = 11,
            AUX2 = 12,
            OXYGENSENSOR = 13
        };

    }
}

/*
 * Holds one set of seven analog readings as doubles; nothing is computed here, and each value
 * stays 0 until assigned.
 */
namespace AltaLor.SDK.DataModels.ASLData
{
    public  class ASLAnalogRawData
    {
        public double O2 { get; set; }
        public double BarometricPressure { get; set; }
        public double AmbientTemperature{ get; set; }
        public double URef { get; set; }
        public double PistonTemperatureSetting { get; set; }
        public double Aux1 { get; set; }
        public double Aux2 { get; set; }
    }
}

/*
 * An immutable copy of one LungData message's readings, taken at construction. LoopTime counts
 * 2000 ticks a second, so two samples 500 ticks apart are 0.25 s apart.
 */
namespace AltaLor.Isl
{
    /// <summary>
    /// One sample of live readings from a LungData frame: pressures in cmH2O, volumes in L,
    /// LoopTime in the device's loop ticks, 2000 a second.
    /// </summary>
    public class LungData
    {
        /// <summary>
        /// As a float, LoopTime holds every whole tick exactly only up to 2^24 = 16,777,216 ticks,
        /// which is about 8388.6 s at 2000 ticks a second. Beyond that, neighbouring ticks round
        /// together.
        /// </summary>
        public float LoopTime { get; }
        public float AirwayPressure { get; }
        public float SpontBreathPressure { get; }
        public float TrachealPressure { get; }
        public float ModelVolumeLeft { get; }
        public float ModelVolumeRight { get; }
        public float ModelPressureLeft { get; }
        public float ModelPressureRight { get; }
        public float PistonVolumePrimary { get; }
        public float PistonVolumeSecondary { get; }
        public int BreathCount { get; }
        public float ChestCompression { get; }

        /// <summary>
        /// Copies each field as it is, with no unit conversion. A null message throws
        /// NullReferenceException at the first read.
        /// </summary>
        public LungData(LungDataMessage msg)
        {
            LoopTime = msg.LoopTime;
            AirwayPressure = msg.AirwayPressure;
            SpontBreathPressure = msg.SpontBreathPressure;
            TrachealPressure = msg.TrachealPressure;
            ModelVolumeLeft = msg.ModelVolumeLeft;
            ModelVolumeRight = msg.ModelVolumeRight;
            ModelPressureLeft = msg.ModelPressureLeft;
            ModelPressureRight = msg.ModelPressureRight;
            PistonVolumePrimary = msg.PistonVolumePrimary;
            PistonVolumeSecondary = msg.PistonVolumeSecondary;
            BreathCount = msg.BreathCount;
            ChestCompression = msg.ChestCompression;
        }
    }
}

/*
 * Takes a snapshot of a LungStatus message at construction. It copies value types and an immutable
 * string into read-only properties, so later changes to the message object do not reach it.
 */
namespace AltaLor.Isl
{
    /// <summary>
    /// The device status from a LungStatus frame.
    /// </summary>
    public class IslStatus
    {
        public string FirmwareVersion { get; }
        public bool SimulationRunning { get; }
        public bool MotionError { get; }
        public bool Overpressure { get; }
        public int DataRateDivider { get; }
        public float PistonDiameter { get; }
        public float LeadScrewPitch { get; }
        public float LeadScrewLength { get; }

        /// <summary>
        /// A null message throws NullReferenceException at the first property read.
        /// </summary>
        public IslStatus(LungStatusMessage msg)
        {
            FirmwareVersion = msg.FirmwareVersion;
            SimulationRunning = msg.SimulationRunning;
            MotionError = msg.MotionError;
            Overpressure = msg.Overpressure;
            DataRateDivider = msg.DataRateDivider;
            PistonDiameter = msg.PistonDiameter;
            LeadScrewPitch = msg.LeadScrewPitch;
            LeadScrewLength = msg.LeadScrewLength;
        }
    }
}

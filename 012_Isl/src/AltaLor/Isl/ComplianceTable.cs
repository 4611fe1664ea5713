namespace AltaLor.Isl
{
    /// <summary>
    /// One compartment's compliance curve as the LungUpdateModel message carries it: pressure
    /// (cmH2O) as a function of volume (L), in five segments split at the volume breakpoints
    /// c_v0..c_v3. Segments 0, 2 and 4 are straight lines (a0 + a1*V), segments 1 and 3 cubics
    /// (a0 + a1*V + a2*V^2 + a3*V^3), all in the compartment's absolute volume. c_s0_a1 is the
    /// elastance (cmH2O/L), so 1000 / c_s0_a1 is the compliance in mL/cmH2O.
    /// </summary>
    public struct ComplianceTable
    {
        public float c_v0, c_v1, c_v2, c_v3;
        public float c_s0_a0, c_s0_a1;
        public float c_s1_a0, c_s1_a1, c_s1_a2, c_s1_a3;
        public float c_s2_a0, c_s2_a1;
        public float c_s3_a0, c_s3_a1, c_s3_a2, c_s3_a3;
        public float c_s4_a0, c_s4_a1;

        /// <summary>
        /// A linear curve of the given compliance (mL/cmH2O): every segment is the same line
        /// through zero.
        /// </summary>
        public static ComplianceTable Linear(float compliance)
        {
            float e = 1000f / compliance;
            return new ComplianceTable
            {
                c_v0 = 0.5f, c_v1 = 1.0f, c_v2 = 1.5f, c_v3 = 2.0f,
                c_s0_a1 = e, c_s1_a1 = e, c_s2_a1 = e, c_s3_a1 = e, c_s4_a1 = e
            };
        }
    }
}

using System;
using System.Collections.Generic;

namespace AltaLor.Isl
{
    /// <summary>
    /// The lung model sent to the device: tracheal and left/right branch resistances (cmH2O/L/s)
    /// by flow direction, a compliance curve per compartment, the spontaneous effort profile
    /// (cmH2O, one sample per model step) and the inertance table the device's inductance value is
    /// looked up in.
    /// </summary>
    public class LungModel
    {
        public LungModelType ModelType { get; set; } = LungModelType.LungModelPressure;

        public float RTracheaIn { get; set; }
        public float RTracheaOut { get; set; }
        public float RLeftIn { get; set; }
        public float RLeftOut { get; set; }
        public float RRightIn { get; set; }
        public float RRightOut { get; set; }

        public ComplianceTable LeftCompliances { get; set; }
        public ComplianceTable RightCompliances { get; set; }

        public float Urc { get; set; }

        public List<float> EffortProfile { get; set; } = new List<float>();

        /// <summary>
        /// Inertance by total compliance (rows: 1, 3, 10, 20, 50, 100 mL/cmH2O) and tracheal
        /// resistance (columns: 3, 5, 10, 25, 50, 100 cmH2O/L/s).
        /// </summary>
        public double[,] InertanceTable { get; set; } = new double[6, 6];

        static readonly double[] InertanceCompliances = { 1, 3, 10, 20, 50, 100 };
        static readonly double[] InertanceResistances = { 3, 5, 10, 25, 50, 100 };

        /// <summary>
        /// A normal adult: 5 cmH2O/L/s in and out of the trachea, 50 mL/cmH2O split
        /// over both lungs, breathing 12 times a minute with 5 cmH2O of effort.
        /// </summary>
        public static LungModel AdultNormal()
        {
            var model = new LungModel { RTracheaIn = 5, RTracheaOut = 5 };
            model.SetCompliances(50f);
            model.EffortProfile = new BreathProfileGenerator { Rate = 12, InspPressure = 5 }.PressureProfile;
            return model;
        }

        /// <summary>
        /// One total compliance (mL/cmH2O), split evenly over the two lungs.
        /// </summary>
        public void SetCompliances(float compliance)
        {
            SetCompliances(compliance / 2, compliance / 2);
        }

        /// <summary>
        /// Linear curves of the given left and right compliances (mL/cmH2O).
        /// </summary>
        public void SetCompliances(float left, float right)
        {
            LeftCompliances = ComplianceTable.Linear(left);
            RightCompliances = ComplianceTable.Linear(right);
        }

        public LungUpdateModelMessage ToUpdateMessage()
        {
            var l = LeftCompliances;
            var r = RightCompliances;
            var msg = new LungUpdateModelMessage
            {
                ModelType = ModelType,
                RTracheaIn = RTracheaIn, RTracheaOut = RTracheaOut,
                RLeftIn = RLeftIn, RLeftOut = RLeftOut,
                RRightIn = RRightIn, RRightOut = RRightOut,
                CLeftV0 = l.c_v0, CLeftV1 = l.c_v1, CLeftV2 = l.c_v2, CLeftV3 = l.c_v3,
                CLeftS0A0 = l.c_s0_a0, CLeftS0A1 = l.c_s0_a1,
                CLeftS1A0 = l.c_s1_a0, CLeftS1A1 = l.c_s1_a1, CLeftS1A2 = l.c_s1_a2, CLeftS1A3 = l.c_s1_a3,
                CLeftS2A0 = l.c_s2_a0, CLeftS2A1 = l.c_s2_a1,
                CLeftS3A0 = l.c_s3_a0, CLeftS3A1 = l.c_s3_a1, CLeftS3A2 = l.c_s3_a2, CLeftS3A3 = l.c_s3_a3,
                CLeftS4A0 = l.c_s4_a0, CLeftS4A1 = l.c_s4_a1,
                CRightV0 = r.c_v0, CRightV1 = r.c_v1, CRightV2 = r.c_v2, CRightV3 = r.c_v3,
                CRightS0A0 = r.c_s0_a0, CRightS0A1 = r.c_s0_a1,
                CRightS1A0 = r.c_s1_a0, CRightS1A1 = r.c_s1_a1, CRightS1A2 = r.c_s1_a2, CRightS1A3 = r.c_s1_a3,
                CRightS2A0 = r.c_s2_a0, CRightS2A1 = r.c_s2_a1,
                CRightS3A0 = r.c_s3_a0, CRightS3A1 = r.c_s3_a1, CRightS3A2 = r.c_s3_a2, CRightS3A3 = r.c_s3_a3,
                CRightS4A0 = r.c_s4_a0, CRightS4A1 = r.c_s4_a1,
                InductanceFlag = (float)Inertance(),
                Urc = Urc,
                SpontaneousProfileLength = EffortProfile?.Count ?? 0
            };
            if (EffortProfile != null)
                msg.SpontaneousProfile.AddRange(EffortProfile);
            return msg;
        }

        /// <summary>
        /// Bilinear look-up in InertanceTable by the total compliance and the tracheal
        /// in-resistance, clamped to the table's edges and rounded to 4 places.
        /// </summary>
        double Inertance()
        {
            if (InertanceTable == null || LeftCompliances.c_s0_a1 == 0 || RightCompliances.c_s0_a1 == 0)
                return 0;
            double c = 1000 / LeftCompliances.c_s0_a1 + 1000 / RightCompliances.c_s0_a1;
            double ci = Index(InertanceCompliances, c), ri = Index(InertanceResistances, RTracheaIn);
            int c0 = (int)ci, r0 = (int)ri, c1 = Math.Min(c0 + 1, 5), r1 = Math.Min(r0 + 1, 5);
            double fc = ci - c0, fr = ri - r0;
            double low = InertanceTable[c0, r0] + (InertanceTable[c0, r1] - InertanceTable[c0, r0]) * fr;
            double high = InertanceTable[c1, r0] + (InertanceTable[c1, r1] - InertanceTable[c1, r0]) * fr;
            return Math.Round(low + (high - low) * fc, 4);
        }

        static double Index(double[] axis, double value)
        {
            if (value <= axis[0]) return 0;
            for (int i = 1; i < axis.Length; i++)
                if (value <= axis[i])
                    return i - 1 + (value - axis[i - 1]) / (axis[i] - axis[i - 1]);
            return axis.Length - 1;
        }
    }
}

using AltaLor.Isl;

namespace ASLServer.VirtualPatient
{
    /// <summary>
    /// How a resistor's pressure drop grows with flow. None: linear (R * Q). X100: mixed, half
    /// linear and half parabolic. X500: parabolic (R * Q * |Q|). The nominal R holds at 1 L/s.
    /// </summary>
    public enum ResistanceType
    {
        None,
        X100,
        X500
    }

    /// <summary>
    /// The lung after one model step: pressures in cmH2O, volumes in L above relaxation.
    /// </summary>
    public class LungModelState
    {
        public double AirwayPressure { get; set; }
        public double TrachealPressure { get; set; }
        public double PressureLeft { get; set; }
        public double PressureRight { get; set; }
        public double VolumeLeft { get; set; }
        public double VolumeRight { get; set; }
        public double VolumeTotal { get; set; }
        public double SpontaneousBreathPressure { get; set; }
    }

    /// <summary>
    /// A two-compartment lung behind the trachea. Each lung's pressure is its compliance curve at
    /// its volume plus the muscle pressure of the spontaneous effort; air flows from the airway
    /// opening through the tracheal resistance and on through each lung's branch resistance,
    /// each taken by the flow's direction (in: towards the lungs). Every step is solved
    /// implicitly, so stiff lungs and zero branch resistances stay stable at the step size.
    /// </summary>
    public class VirtualPatient
    {
        ComplianceTable _left, _right;
        double _rTracheaIn, _rTracheaOut, _rLeftIn, _rLeftOut, _rRightIn, _rRightOut;
        double _linear = 1, _parabolic = 0;

        double _volumeLeft, _volumeRight;
        double _flowLeft, _flowRight;

        /// <summary>
        /// Starts at rest, 25 mL/cmH2O a lung behind 5 cmH2O/L/s of trachea, until a model is
        /// set.
        /// </summary>
        public VirtualPatient()
        {
            SetCompliances(ComplianceTable.Linear(25), ComplianceTable.Linear(25));
            SetResistances(5, 5, 0, 0, 0, 0, ResistanceType.None);
        }

        public void SetCompliances(ComplianceTable left, ComplianceTable right)
        {
            _left = left;
            _right = right;
        }

        public void SetResistances(double tracheaIn, double tracheaOut, double leftIn, double leftOut,
            double rightIn, double rightOut, ResistanceType type)
        {
            _rTracheaIn = tracheaIn;
            _rTracheaOut = tracheaOut;
            _rLeftIn = leftIn;
            _rLeftOut = leftOut;
            _rRightIn = rightIn;
            _rRightOut = rightOut;
            (_linear, _parabolic) = type switch
            {
                ResistanceType.X100 => (0.5, 0.5),
                ResistanceType.X500 => (0.0, 1.0),
                _ => (1.0, 0.0)
            };
        }

        /// <summary>
        /// Advances the lung by dt seconds with the given pressure at the airway opening and muscle
        /// pressure (negative draws air in).
        /// </summary>
        public LungModelState Iteration(double airwayPressure, double musclePressure, double dt)
        {
            double pLeft = Recoil(_left, _volumeLeft, out double eLeft) + musclePressure;
            double pRight = Recoil(_right, _volumeRight, out double eRight) + musclePressure;

            // Backward Euler with each lung's pressure linearised at its volume:
            //   Pao - rT*(qL + qR) - rL*qL = pL + eL*dt*qL   (and the same for the right).
            // The resistances are chosen by the last flows' directions and sizes; the step is
            // solved again while a direction flips.
            double qLeft = _flowLeft, qRight = _flowRight, rTrachea = 0;
            for (int pass = 0; pass < 4; pass++)
            {
                rTrachea = Resistance(qLeft + qRight, _rTracheaIn, _rTracheaOut);
                double aLeft = rTrachea + Resistance(qLeft, _rLeftIn, _rLeftOut) + eLeft * dt;
                double aRight = rTrachea + Resistance(qRight, _rRightIn, _rRightOut) + eRight * dt;
                double bLeft = airwayPressure - pLeft, bRight = airwayPressure - pRight;
                double det = aLeft * aRight - rTrachea * rTrachea;
                double nLeft = (bLeft * aRight - rTrachea * bRight) / det;
                double nRight = (aLeft * bRight - rTrachea * bLeft) / det;
                bool settled = (nLeft >= 0) == (qLeft >= 0) && (nRight >= 0) == (qRight >= 0)
                    && (nLeft + nRight >= 0) == (qLeft + qRight >= 0);
                // A resistance that grows with the flow swaps between two guesses (q, then b / (R*q));
                // the mean of the last two settles on the flow.
                qLeft = _parabolic == 0 ? nLeft : (qLeft + nLeft) / 2;
                qRight = _parabolic == 0 ? nRight : (qRight + nRight) / 2;
                if (settled && _parabolic == 0)
                    break;
            }

            _flowLeft = qLeft;
            _flowRight = qRight;
            _volumeLeft += qLeft * dt;
            _volumeRight += qRight * dt;

            return new LungModelState
            {
                AirwayPressure = airwayPressure,
                TrachealPressure = airwayPressure - rTrachea * (qLeft + qRight),
                PressureLeft = Recoil(_left, _volumeLeft, out _) + musclePressure,
                PressureRight = Recoil(_right, _volumeRight, out _) + musclePressure,
                VolumeLeft = _volumeLeft,
                VolumeRight = _volumeRight,
                VolumeTotal = _volumeLeft + _volumeRight,
                SpontaneousBreathPressure = musclePressure
            };
        }

        double Resistance(double flow, double rIn, double rOut)
        {
            double r = flow >= 0 ? rIn : rOut;
            return r * (_linear + _parabolic * Math.Abs(flow));
        }

        /// <summary>
        /// The compliance curve's pressure at volume v (L) and its slope there: lines below c_v0,
        /// between c_v1 and c_v2 and above c_v3, cubics between.
        /// </summary>
        static double Recoil(ComplianceTable c, double v, out double slope)
        {
            double a0, a1, a2 = 0, a3 = 0;
            if (v < c.c_v0) { a0 = c.c_s0_a0; a1 = c.c_s0_a1; }
            else if (v < c.c_v1) { a0 = c.c_s1_a0; a1 = c.c_s1_a1; a2 = c.c_s1_a2; a3 = c.c_s1_a3; }
            else if (v < c.c_v2) { a0 = c.c_s2_a0; a1 = c.c_s2_a1; }
            else if (v < c.c_v3) { a0 = c.c_s3_a0; a1 = c.c_s3_a1; a2 = c.c_s3_a2; a3 = c.c_s3_a3; }
            else { a0 = c.c_s4_a0; a1 = c.c_s4_a1; }
            slope = a1 + 2 * a2 * v + 3 * a3 * v * v;
            return a0 + v * (a1 + v * (a2 + v * a3));
        }
    }
}

/*
 * Converts compliance between the mL/cmH2O text a user sees and the values stored in the
 * "(lung_model)" module, where each side holds a reciprocal form. C treats both lungs as one
 * compartment: it shows 2000 divided by the stored left value and writes the same 2000/compliance
 * to left and right. Cleft and Cright each use 1000/compliance for their own side. So a combined
 * value of 50 stores 40 on both sides, and each side reads back as 25. Writes are clamped to
 * [minCompliance, maxCompliance], which is 0.25 to 250 by default.
 */
using System;
using System.Globalization;

namespace Plugin_ASLLungModel
{
    public class C : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Compliance";
        public override bool OneCompartment => true;
        public override string Unit => "(mL/cmH2O)";
        protected override string subscribtionVR3 => "c_left_s0_a1";
        /// <summary>
        /// Reads only the left variable; ConvertToVR3 writes both sides with the same value. A
        /// result just under a whole number, e.g. 29.9996, is snapped to 30, which hides
        /// floating-point noise from the reciprocal. A result just above a whole number, e.g.
        /// 30.0004, is left as is. A stored 0 yields "Infinity".
        /// </summary>
        protected override string ConvertToVariable()
        {
            var Val = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture);
            var Result = (2000 / Val);
            if (Result != 0.5 && (Math.Round(Result) - Result) < 0.001 && (Math.Round(Result) - Result) > 0)
            {
                Result = Math.Round(Result);
            }
            return Result.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Clamps the input (300 becomes 250, 0.1 becomes 0.25), then stores 2000/value, so 50
        /// stores 40. The two side writes sit inside BeginSet/EndSet; the single-side classes write
        /// without that bracket.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            if (Convert.ToDouble(value, CultureInfo.InvariantCulture) > maxCompliance)
            {
                value = maxCompliance.ToString(CultureInfo.InvariantCulture);
            }
            else if (Convert.ToDouble(value, CultureInfo.InvariantCulture) < minCompliance)
            {
                value = minCompliance.ToString(CultureInfo.InvariantCulture);
            }
            Parameters.BeginSet();
            var Val = (2000 / Convert.ToDouble(value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value = Val;
            Parameters.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value = Val;
            Parameters.EndSet();
        }
        #endregion
    }
    public class Cright : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Right Compliance";
        public override bool OneCompartment => false;
        public override string Unit => "(mL/cmH2O)";
        protected override string subscribtionVR3 => "c_right_s0_a1";
        /// <summary>
        /// Same snapping as C, but over 1000 divided by this side's own stored value.
        /// </summary>
        protected override string ConvertToVariable()
        {
            var Val = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value, CultureInfo.InvariantCulture);
            var Result = (1000 / Val);
            if (Result != 0.25 && Math.Round(Result) - Result < 0.001 && Math.Round(Result) - Result > 0)
            {
                Result = Math.Round(Result);
            }
            return Result.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Clamps like C, then stores 1000/value on the right side only, so 25 stores 40.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            if (Convert.ToDouble(value, CultureInfo.InvariantCulture) > maxCompliance)
            {
                value = maxCompliance.ToString(CultureInfo.InvariantCulture);
            }
            else if (Convert.ToDouble(value, CultureInfo.InvariantCulture) < minCompliance)
            {
                value = minCompliance.ToString(CultureInfo.InvariantCulture);
            }
            var Val = (1000 / Convert.ToDouble(value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value = Val;
        }
        #endregion
    }
    public class Cleft : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Left Compliance";
        public override bool OneCompartment => false;
        public override string Unit => "(mL/cmH2O)";
        protected override string subscribtionVR3 => "c_left_s0_a1";
        protected override string ConvertToVariable()
        {
            var Val = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture);
            var Result = (1000 / Val);
            if (Result != 0.25 && Math.Round(Result) - Result < 0.001 && Math.Round(Result) - Result > 0)
            {
                Result = Math.Round(Result);
            }
            return Result.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Mirror of Cright for the left side. It shares c_left_s0_a1 with C, so entering 25 here
        /// stores 40, and C then shows 50.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            if (Convert.ToDouble(value, CultureInfo.InvariantCulture) > maxCompliance)
            {
                value = maxCompliance.ToString(CultureInfo.InvariantCulture);
            }
            else if (Convert.ToDouble(value, CultureInfo.InvariantCulture) < minCompliance)
            {
                value = minCompliance.ToString(CultureInfo.InvariantCulture);
            }
            var Val = (1000 / Convert.ToDouble(value, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value = Val;
        }
        #endregion
    }
}

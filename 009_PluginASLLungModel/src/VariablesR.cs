/*
 * Maps airway-branch resistances in cmH2O/L/s between the shown text and the "(lung_model)"
 * module, with one class per side and per phase. Reads return the stored string unchanged. Writes
 * parse with the invariant culture, clamp to [BranchMinRes, MaxResistance] (1 to 150 by default)
 * and store the result. Rright and Rleft set the inspiratory and expiratory variables to the same
 * value and report InEqualsOut true; each _in and _out class touches only its own variable.
 */
using System;
using System.Globalization;

namespace Plugin_ASLLungModel
{
    public class Rright : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Right Branch";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        /// <summary>
        /// Subscribes only to r_right_in, so a change made elsewhere to r_right_out alone does not
        /// refresh this view.
        /// </summary>
        protected override string subscribtionVR3 => "r_right_in";
        /// <summary>
        /// Returns the stored text without parsing, so no rounding or clamping applies on the way
        /// out.
        /// </summary>
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value;
        }
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.BeginSet();
            Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["r_right_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.EndSet();
        }
        #endregion
    }
    /// <summary>
    /// Reads and subscribes to r_right_in, so this view also refreshes when Rright writes that
    /// variable.
    /// </summary>
    public class Rright_in : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Right Branch insp.";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_right_in";
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value;
        }
        /// <summary>
        /// Writes only r_right_in, with no BeginSet/EndSet bracket, and r_right_out keeps its
        /// value; the combined Rright view then shows just this inspiratory value.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
    public class Rright_out : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Right Branch exp.";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_right_out";
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_right_out"].Value;
        }
        /// <summary>
        /// Clamps to the same range and writes r_right_out alone; for example, 0 becomes 1.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_right_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
    public class Rleft : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Left Branch";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        /// <summary>
        /// Reads and subscribes to r_left_in, so it reports the inspiratory side even when
        /// r_left_out differs.
        /// </summary>
        protected override string subscribtionVR3 => "r_left_in";
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value;
        }
        /// <summary>
        /// Same as Rright on the left variables: clamp, then write r_left_in and r_left_out
        /// together between BeginSet and EndSet.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.BeginSet();
            Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["r_left_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.EndSet();
        }
        #endregion
    }
    /// <summary>
    /// Rleft_in and Rleft_out mirror Rright_in and Rright_out on the left-side variables.
    /// </summary>
    public class Rleft_in : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Left Branch insp.";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_left_in";
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value;
        }
        /// <summary>
        /// Writes r_left_in only: 75 is stored as 75, and r_left_out is untouched.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
    public class Rleft_out : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Left Branch exp.";
        public override bool OneCompartment => false;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_left_out";
        protected override string ConvertToVariable()
        {
            return Parameters.Modules["(lung_model)"].Variables["r_left_out"].Value;
        }
        /// <summary>
        /// Writes r_left_out only, clamped to [1, 150] with the default limits.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < BranchMinRes)
            {
                Val = BranchMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_left_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}

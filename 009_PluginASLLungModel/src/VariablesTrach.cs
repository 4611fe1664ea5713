/*
 * Maps tracheal resistance between the shown text and the "(lung_model)" module, adding
 * TrachResOffs on display and subtracting it on write. With the default offset of 20, entering 50
 * stores 30, which reads back as 50. Connect sets the offset to 0 when GetDeviceType reports ISL
 * mode, which makes the mapping direct. Rtrachea sets the inspiratory and expiratory values
 * together, while Rtrachea_in and Rtrachea_out each set one of them.
 */
using System;
using System.Globalization;

namespace Plugin_ASLLungModel
{
    public class Rtrachea : Variable
    {
        #region Overrides
        public override bool InEqualsOut => true;
        public override string Name => "Trachea";
        public override bool OneCompartment => true;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_trachea_in";
        /// <summary>
        /// A stored value at or above MaxResistance is shown as MaxResistance with no offset, so a
        /// stored 150 shows 150, not 170. Below that, the offset is added, so a stored 100 shows
        /// 120.
        /// </summary>
        protected override string ConvertToVariable()
        {
            if (Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value, CultureInfo.InvariantCulture) >= MaxResistance)
            {
                return Convert.ToString(MaxResistance);
            }
            return Convert.ToString((Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value,
                CultureInfo.InvariantCulture) + TrachResOffs), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The offset is removed before clamping to [TrachMinRes, MaxResistance], 3 to 150 by
        /// default. Entering 10 gives -10, which is stored as 3 and then shows as 23. Entering 200
        /// gives 180, which is stored as 150 and shown as 150.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < TrachMinRes)
            {
                Val = TrachMinRes;
            }
            // Both phase variables are written inside one BeginSet/EndSet pair, as in the combined
            // branch classes.
            Parameters.BeginSet();
            Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.Modules["(lung_model)"].Variables["r_trachea_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
            Parameters.EndSet();
        }
        #endregion
    }
    public class Rtrachea_in : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Trachea insp.";
        public override bool OneCompartment => true;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_trachea_in";
        /// <summary>
        /// Same display rule as Rtrachea, over r_trachea_in, which both classes read and subscribe
        /// to.
        /// </summary>
        protected override string ConvertToVariable()
        {
            if (Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value, CultureInfo.InvariantCulture) >= MaxResistance)
            {
                return Convert.ToString(MaxResistance);
            }
            return Convert.ToString((Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value,
                CultureInfo.InvariantCulture) + TrachResOffs), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Writes r_trachea_in alone after removing the offset and clamping; r_trachea_out is left
        /// unchanged.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < TrachMinRes)
            {
                Val = TrachMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
    public class Rtrachea_out : Variable
    {
        #region Overrides
        public override bool InEqualsOut => false;
        public override string Name => "Trachea exp.";
        public override bool OneCompartment => true;
        public override string Unit => "(cmH2O/L/s)";
        protected override string subscribtionVR3 => "r_trachea_out";
        /// <summary>
        /// Same display rule, applied to r_trachea_out, the only variable this class reads, writes
        /// and subscribes to.
        /// </summary>
        protected override string ConvertToVariable()
        {
            if (Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_out"].Value, CultureInfo.InvariantCulture) >= MaxResistance)
            {
                return Convert.ToString(MaxResistance);
            }
            return Convert.ToString((Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["r_trachea_out"].Value,
                CultureInfo.InvariantCulture) + TrachResOffs), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// With offset 0 in ISL mode, entering 2 is clamped up to 3.
        /// </summary>
        protected override void ConvertToVR3(string value)
        {
            var Val = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
            if (Val > MaxResistance)
            {
                Val = MaxResistance;
            }
            else if (Val < TrachMinRes)
            {
                Val = TrachMinRes;
            }
            Parameters.Modules["(lung_model)"].Variables["r_trachea_out"].Value = Val.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}

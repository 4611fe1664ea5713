/*
 * Exposes each adjustable lung-model setting of the VR3 simulation as a LungModelParam subclass
 * whose string Value property reads from or writes to VR3 through Vr3Helper on every access. The
 * LungModelData constructor finds every concrete subclass by reflection and puts one fresh
 * instance of each into LungModel, and the static helpers search such a list by VR3 key or by
 * display name. On write, numeric settings parse invariant text, round by their step, clamp to
 * their limits and, unless Vr3Helper.ignoreUpdates is set, push one or more VR3 keys. On read they
 * convert back and, while neither randomizing nor trending, refresh BaseValue. The combined
 * resistances, C and OneCompartmentModel write several keys at once and wrap them in
 * BeginSet/EndSet unless Vr3Helper.moreToSet is already true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;

namespace AltaLor.SDK.DataModels;
/// <summary>
/// Each LungModelData owns its own instances, so the limit fields and random state of one list's
/// settings are separate from those of any other list.
/// </summary>
public class LungModelData
{
  /// <summary>
  /// The order follows Assembly.GetTypes, which has no defined order, so callers should find
  /// settings by key or name rather than by index.
  /// </summary>
  public List<LungModelParam> LungModel { get; set; } // List of lung model params

  /// <summary>
  /// Adding a concrete subclass of LungModelParam anywhere in this assembly adds it to the list
  /// with no other registration. Each one needs a public parameterless constructor, or
  /// Activator.CreateInstance throws.
  /// </summary>
  public LungModelData()
  {
    LungModel = new List<LungModelParam>();

    // The abstract check and IsSubclassOf both keep LungModelParam itself out, so only the
    // concrete settings are created.
    foreach (Type type in Assembly.GetAssembly(typeof(LungModelParam))!.GetTypes().Where(myType => myType is { IsClass: true, IsAbstract: false } && myType.IsSubclassOf(typeof(LungModelParam))))
    {
      // Creating an instance runs only the field initializers and the empty base constructor, so
      // no VR3 read or write happens while the list is built.
      LungModel.Add((LungModelParam)Activator.CreateInstance(type)!);
    }
  }
  /// <summary>
  /// Matches on VR3name and returns the first match, or null if none. Several types share a key:
  /// Rtrachea and Rtrachea_in both use r_trachea_in, Rright and Rright_in use r_right_in, Rleft and
  /// Rleft_in use r_left_in, and C and Cleft use c_left_s0_a1. The result for those keys depends on
  /// list order. A null list throws, and an empty list returns null.
  /// </summary>
  public static LungModelParam GetLungModelItemById(List<LungModelParam> dataModel, string parameterId)
  {
    if (dataModel == null) throw new NullReferenceException("Provided empty vent setting list.");

    return dataModel.Find(e => e.VR3name == parameterId);
  }

  /// <summary>
  /// The display names of the settings here are all distinct, so this finds at most one. The
  /// comparison is ordinal and case-sensitive, so "trachea" does not match "Trachea".
  /// </summary>
  public static LungModelParam GetLungModelItemByNameId(List<LungModelParam> dataModel, string parameterName)
  {
    if (dataModel == null) throw new NullReferenceException("Provided empty vent setting list.");

    return dataModel.Find(e => e.Name == parameterName);
  }

  /// <summary>
  /// Parses the live value with the invariant culture. A value that is not a number throws, and the
  /// message is the raw text that failed to parse.
  /// </summary>
  public static double GetLungModelValueAsDouble(List<LungModelParam> dataModel, string parameterId)
  {
    // If no setting has this key, model is null and reading Value throws NullReferenceException.
    // Reading Value queries VR3 live rather than a stored copy.
    LungModelParam model = GetLungModelItemById(dataModel, parameterId);
    // NumberStyles.Float accepts surrounding whitespace, a sign, a decimal point and an exponent,
    // but not group separators. For example, "1.5e2" gives 150 and "1,5" fails.
    if (double.TryParse(model.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
      return d;
    throw new ArgumentException(model.Value);
  }


  #region Lung Model Classes
  /// <summary>
  /// The base for every setting. The abstract getters give fixed metadata per subclass, and the
  /// protected conversion pair is reached only through Value.
  /// </summary>
  public abstract class LungModelParam
  {
    public abstract string Name { get; }
    public abstract string Module { get; }
    public abstract string Unit { get; }
    /// <summary>
    /// In this file, OneCompartment is true for the trachea settings and C and false for the branch
    /// and side settings. InEqualsOut is true for combined settings and false for the separate
    /// inspiratory and expiratory ones.
    /// </summary>
    public abstract bool OneCompartment { get; }
    public abstract bool InEqualsOut { get; }
    /// <summary>
    /// The key used by the by-id lookup. Combined resistances report their "_in" key, because they
    /// read from that key and write both keys.
    /// </summary>
    public abstract string VR3name { get; }
    /// <summary>
    /// Max, Min and StepSize are text. Resistance and compliance types format them from the limit
    /// fields with the current culture, and the flag types return null for Max and Min.
    /// </summary>
    public abstract string Max { get; }
    public abstract string Min { get; }
    public abstract string StepSize { get; }
    public abstract bool Trendable { get; }
    // Subclasses must implement both of these, 'ConvertToVariable' should return the string version of the value currently set in VR3, and 'ConvertToVR3' should take a string value and set it to VR3
    protected abstract string ConvertToVariable();
    protected abstract void ConvertToVR3(string value);

    public LungModelParam()
    {

    }
    /// <summary>
    /// Nothing is cached: each get queries VR3 and may overwrite BaseValue, and each set rounds,
    /// clamps and writes. Two reads in a row can differ if VR3 changed between them.
    /// </summary>
    public string Value
    {
      get
      {
        return ConvertToVariable();
      }
      set
      {
        ConvertToVR3(value);
      }
    }

    /// <summary>
    /// Replace is the only code here that reads LastValue, which it applies as the new Value.
    /// Nothing in this file assigns it.
    /// </summary>
    public string LastValue { get; set; }
    public bool Trending { get; set; }
    public string TrendEndValue { get; set; }
    public string TrendEndTime { get; set; }
    /// <summary>
    /// Randomized and Trending control the BaseValue refresh in the numeric getters. While either
    /// is true, BaseValue keeps the last value read before that.
    /// </summary>
    public bool Randomized { get; set; }
    public string BaseValue { get; set; }
    /// <summary>
    /// The random fields are only stored here and copied by Replace.
    /// </summary>
    public double RandomMin { get; set; }
    public double RandomMax { get; set; }
    public double? RandomAmplitude { get; set; }
    public int? RandomSeed { get; set; }
    public Random RandomNumGenerator { get; set; }

    /// <summary>
    /// The limits are public instance fields, so changing one on a single setting does not affect
    /// the other settings in the same list.
    /// </summary>
    public double MaxResistance = 350;
    public double TrachMinRes = 3;
    public double BranchMinRes = 1;
    public double MaxCompliance = 250;
    public double MinCompliance = 0.25;
    /// <summary>
    /// Trachea settings add this offset on read and subtract it on write, so a reading round-trips
    /// through Value. The branch settings ignore it.
    /// </summary>
    public double TrachResOffs = 0;
    /// <summary>
    /// The write paths, and C's read path, round to a whole number for a step of 1 and to one
    /// decimal for 0.1, and leave any other step unrounded. The switch compares doubles exactly, so
    /// 0.1 must be that exact literal.
    /// </summary>
    public double ResistanceStep = 1;
    public double ComplianceStep = 1;

    /// <summary>
    /// Value is assigned first, which converts and writes to VR3 at once unless
    /// Vr3Helper.ignoreUpdates is set. For a numeric setting, a null LastValue converts to 0 and
    /// then clamps to the minimum. RandomNumGenerator is copied as a reference, so both settings
    /// then draw from the same Random.
    /// </summary>
    public void Replace(LungModelParam param)
    {
      Value = param.LastValue;
      Trending = param.Trending;
      TrendEndValue = param.TrendEndValue;
      TrendEndTime = param.TrendEndTime;
      Randomized = param.Randomized;
      BaseValue = param.BaseValue;
      RandomMin = param.RandomMin;
      RandomMax = param.RandomMax;
      RandomAmplitude = param.RandomAmplitude;
      RandomSeed = param.RandomSeed;
      RandomNumGenerator = param.RandomNumGenerator;
      }


        public event EventHandler? LMTrendComplete;
        /// <summary>
        /// Copying the delegate to a local means a handler removed by another thread between the
        /// null check and the call cannot cause a null invocation. Nothing in this file raises the
        /// event, so callers must invoke this method.
        /// </summary>
        public virtual void RaiseLMTrendComplete()
        {
            EventHandler handler = LMTrendComplete;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }

    #region LungModelSettings

    #region Default

    /// <summary>
    /// Sets inspiratory and expiratory trachea resistance together: it reads r_trachea_in and
    /// writes the same value to both keys, so they stay equal.
    /// </summary>
    class Rtrachea : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }
    public override string Name
    {
      get { return "Trachea"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }

    public override bool OneCompartment
    {
      get { return true; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_trachea_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return this.TrachMinRes.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      // The offset is added to the raw reading. For example, with TrachResOffs 2 and VR3 holding
      // 10, the result starts as 12.
      double temp = Vr3Helper.GetDouble(Module, VR3name) + TrachResOffs;

      if (Randomized == false && Trending == false)
      {
        // BaseValue keeps the unrounded, offset-adjusted reading, so it can carry decimals that
        // the returned text drops.
        this.BaseValue = Convert.ToString(temp);
      }

      // The returned text is always rounded to a whole number, whatever ResistanceStep is.
      // Math.Round uses banker's rounding, so 4.6 reads as "5" and 2.5 reads as "2".
      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      // A non-numeric string throws FormatException, and null converts to 0. The offset is removed
      // before rounding and clamping, so the limits apply to the raw VR3 value.
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
      // With a step of 0.1, an input of 4.56 becomes 4.6; with a step of 1, it becomes 5.
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      // With the default limits, "400" is stored as 350 and "2" is stored as 3.
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < TrachMinRes)
      {
        temp = TrachMinRes;
      }

      // When ignoreUpdates is set, the value is still parsed, rounded and clamped, but nothing is
      // sent to VR3.
      if (!Vr3Helper.ignoreUpdates)
      {
        // When moreToSet is already true, the two writes are issued without their own
        // BeginSet/EndSet pair.
        if (!Vr3Helper.moreToSet)
        {
          Vr3Helper.BeginSet();
          Vr3Helper.Set("(lung_model)", "r_trachea_in", temp);
          Vr3Helper.Set("(lung_model)", "r_trachea_out", temp);
          Vr3Helper.EndSet();
        }
        else
        {
          Vr3Helper.Set("(lung_model)", "r_trachea_in", temp);
          Vr3Helper.Set("(lung_model)", "r_trachea_out", temp);
        }

      }
    }
  }

  /// <summary>
  /// Writes only r_trachea_in, leaving r_trachea_out as it was. It uses the same offset, rounding
  /// and clamping as the combined trachea setting.
  /// </summary>
  class Rtrachea_in : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }
    public override string Name
    {
      get { return "Trachea insp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return true; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_trachea_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return this.TrachMinRes.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name) + TrachResOffs;

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < TrachMinRes)
      {
        temp = TrachMinRes;
      }

      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set("(lung_model)", "r_trachea_in", temp);
      }
    }
  }

  /// <summary>
  /// Expiratory trachea resistance: it reads and writes only r_trachea_out, with the same offset,
  /// rounding and trachea minimum.
  /// </summary>
  class Rtrachea_out : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }

    public override string Name
    {
      get { return "Trachea exp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return true; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_trachea_out"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return this.TrachMinRes.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }

    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name) + TrachResOffs;

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture) - TrachResOffs;
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < TrachMinRes)
      {
        temp = TrachMinRes;
      }
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp);
      }
    }
  }

  /// <summary>
  /// Combined right-branch resistance: it reads r_right_in and writes the same value to r_right_in
  /// and r_right_out. It applies no offset and clamps to BranchMinRes instead of the trachea
  /// minimum.
  /// </summary>
  class Rright : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Right Branch"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_right_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    /// <summary>
    /// The fixed text "1" matches BranchMinRes only while that field keeps its initial value,
    /// because the write path clamps to the field.
    /// </summary>
    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }

      // For example, "0.4" with a step of 1 rounds to 0 and is then raised to BranchMinRes, 1;
      // "500" is lowered to 350.
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }

      if (!Vr3Helper.ignoreUpdates)
      {
        if (!Vr3Helper.moreToSet)
        {
          Vr3Helper.BeginSet();
          Vr3Helper.Set(Module, "r_right_in", temp);
          Vr3Helper.Set(Module, "r_right_out", temp);
          Vr3Helper.EndSet();
        }
        else
        {
          Vr3Helper.Set(Module, "r_right_in", temp);
          Vr3Helper.Set(Module, "r_right_out", temp);
        }

      }
    }
  }

  /// <summary>
  /// Inspiratory right-branch resistance: it reads and writes only r_right_in, with branch limits
  /// and no offset.
  /// </summary>
  class Rright_in : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }

    public override string Name
    {
      get { return "Right Branch insp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_right_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }

      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp);
      }

    }
  }

  /// <summary>
  /// Expiratory right-branch resistance: it reads and writes only r_right_out.
  /// </summary>
  class Rright_out : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }

    public override string Name
    {
      get { return "Right Branch exp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_right_out"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp);
      }
    }
  }

  /// <summary>
  /// Combined left-branch resistance: it reads r_left_in and writes the same value to r_left_in and
  /// r_left_out, with branch limits and no offset.
  /// </summary>
  class Rleft : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Left Branch"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_left_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }

      if (!Vr3Helper.ignoreUpdates)
      {
        if (!Vr3Helper.moreToSet)
        {
          Vr3Helper.BeginSet();
          Vr3Helper.Set(Module, "r_left_in", temp);
          Vr3Helper.Set(Module, "r_left_out", temp);
          Vr3Helper.EndSet();
        }
        else
        {
          Vr3Helper.Set(Module, "r_left_in", temp);
          Vr3Helper.Set(Module, "r_left_out", temp);
        }

      }
    }
  }

  /// <summary>
  /// Inspiratory left-branch resistance: it reads and writes only r_left_in.
  /// </summary>
  class Rleft_in : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }

    public override string Name
    {
      get { return "Left Branch insp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_left_in"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }

      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp);
      }

    }
  }

  /// <summary>
  /// Expiratory left-branch resistance: it reads and writes only r_left_out.
  /// </summary>
  class Rleft_out : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return false; }
    }

    public override string Name
    {
      get { return "Left Branch exp."; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(cmH2O/L/s)"; }
    }
    public override string VR3name
    {
      get { return "r_left_out"; }
    }

    public override string Max
    {
      get { return this.MaxResistance.ToString(); }
    }

    public override string Min
    {
      get { return "1"; }
    }
    public override string StepSize
    {
      get { return this.ResistanceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(temp);
      }

      temp = Math.Round(temp);
      return Convert.ToString(temp);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ResistanceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxResistance)
      {
        temp = MaxResistance;
      }
      else if (temp < BranchMinRes)
      {
        temp = BranchMinRes;
      }
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp);
      }
    }
  }

  /// <summary>
  /// Total compliance over both sides. It reads the sum of the two side compliances and, on write,
  /// gives each side half the total.
  /// </summary>
  class C : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Compliance"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return true; }
    }
    public override string Unit
    {
      get { return "(mL/cmH2O)"; }
    }
    public override string VR3name
    {
      get { return "c_left_s0_a1"; }
    }

    public override string Max
    {
      get { return this.MaxCompliance.ToString(); }
    }

    public override string Min
    {
      get { return this.MinCompliance.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ComplianceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }


    protected override string ConvertToVariable()
    {
      // Each side is converted as 1000 divided by the stored value. For example, two stored values
      // of 40 give 25 + 25 = 50. A stored 0 gives infinity rather than an exception, because this
      // is double division.
      double pre_temp = (1000 / Vr3Helper.GetDouble(Module, "c_left_s0_a1"));
      double pre_temp2 = (1000 / Vr3Helper.GetDouble(Module, "c_right_s0_a1"));
      double temp = pre_temp + pre_temp2;
      if (temp != 0.5)
      {
        // This snaps only values just below an integer: 49.9996 becomes 50, but 50.0004 stays as
        // it is, because the difference is then negative.
        if (Math.Round(temp) - temp < 0.001 && Math.Round(temp) - temp > 0)
        {
          temp = Math.Round(temp);
        }
      }

      if (Randomized == false && Trending == false)
      {
        // BaseValue is set before the step rounding below, so it keeps any decimals.
        this.BaseValue = Convert.ToString(temp);
      }

      // Unlike the resistances, the rounding on read follows ComplianceStep, so a step of 0.1
      // shows one decimal.
      switch (this.ComplianceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }

      return temp.ToString(CultureInfo.InvariantCulture);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ComplianceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      // With the defaults, "300" becomes 250 and "0.1" becomes 0.25.
      if (temp > MaxCompliance)
      {
        temp = MaxCompliance;
      }
      else if (temp < MinCompliance)
      {
        temp = MinCompliance;
      }
      if (!Vr3Helper.ignoreUpdates)
      {
        if (!Vr3Helper.moreToSet)
        {
          Vr3Helper.BeginSet();
          // 2000 divided by the total is written to each side, so reading back gives 1000/x twice,
          // which adds up to the total. For example, 50 stores "40" per side, and 25 + 25 reads
          // back as 50.
          string temp2 = (2000 / temp).ToString(CultureInfo.InvariantCulture);
          Vr3Helper.Set(Module, "c_left_s0_a1", temp2);
          Vr3Helper.Set(Module, "c_right_s0_a1", temp2);
          Vr3Helper.EndSet();
        }
        else
        {
          string temp2 = (2000 / temp).ToString(CultureInfo.InvariantCulture);
          Vr3Helper.Set(Module, "c_left_s0_a1", temp2);
          Vr3Helper.Set(Module, "c_right_s0_a1", temp2);
        }

      }
    }
  }

  /// <summary>
  /// Right-side compliance alone, converted as 1000 divided by the stored value in both directions
  /// and limited to the same range as C.
  /// </summary>
  class Cright : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Right Compliance"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(mL/cmH2O)"; }
    }
    public override string VR3name
    {
      get { return "c_right_s0_a1"; }
    }

    public override string Max
    {
      get { return this.MaxCompliance.ToString(); }
    }

    public override string Min
    {
      get { return this.MinCompliance.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ComplianceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }

    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);
      // For example, a stored 20 reads as 50, and a stored 15 reads as 66.666… and stays
      // unsnapped, because its rounded value is below it.
      double pre_temp = (1000 / temp);
      if (pre_temp != 0.25)
      {
        // had to do this because sometimes it reads out 66.66666666664     
        if (Math.Round(pre_temp) - pre_temp < 0.001 && Math.Round(pre_temp) - pre_temp > 0)
        {
          pre_temp = Math.Round(pre_temp);
        }
      }

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(pre_temp);
      }

      switch (this.ComplianceStep)
      {
        case 1:
          pre_temp = Math.Round(pre_temp);
          break;
        case (0.1):
          pre_temp = Math.Round(pre_temp, 1);
          break;
        default:
          break;

      }

      return pre_temp.ToString(CultureInfo.InvariantCulture);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ComplianceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxCompliance)
      {
        temp = MaxCompliance;
      }
      else if (temp < MinCompliance)
      {
        temp = MinCompliance;
      }
      // For example, the minimum 0.25 stores "4000" and the maximum 250 stores "4". The text is
      // built even when ignoreUpdates stops the write.
      string temp2 = (1000 / temp).ToString(CultureInfo.InvariantCulture);
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp2);
      }
    }
  }

  /// <summary>
  /// Left-side compliance alone. It mirrors Cright on c_left_s0_a1, which is also the key C
  /// reports.
  /// </summary>
  class Cleft : LungModelParam
  { // LungModel Node Settings

    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Left Compliance"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(mL/cmH2O)"; }
    }
    public override string VR3name
    {
      get { return "c_left_s0_a1"; }
    }

    public override string Max
    {
      get { return this.MaxCompliance.ToString(); }
    }

    public override string Min
    {
      get { return this.MinCompliance.ToString(); }
    }
    public override string StepSize
    {
      get { return this.ComplianceStep.ToString(); }
    }

    public override bool Trendable
    {
      get { return true; }
    }

    protected override string ConvertToVariable()
    {
      double temp = Vr3Helper.GetDouble(Module, VR3name);
      double pre_temp = (1000 / temp);
      if (pre_temp != 0.25)
      {
        // had to do this because sometimes it reads out 66.66666666664     
        if (Math.Round(pre_temp) - pre_temp < 0.001 && Math.Round(pre_temp) - pre_temp > 0)
        {
          pre_temp = Math.Round(pre_temp);
        }
      }

      if (Randomized == false && Trending == false)
      {
        this.BaseValue = Convert.ToString(pre_temp);
      }

      switch (this.ComplianceStep)
      {
        case 1:
          pre_temp = Math.Round(pre_temp);
          break;
        case (0.1):
          pre_temp = Math.Round(pre_temp, 1);
          break;
        default:
          break;

      }
      return pre_temp.ToString(CultureInfo.InvariantCulture);
    }

    protected override void ConvertToVR3(string value)
    {
      double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
      switch (this.ComplianceStep)
      {
        case 1:
          temp = Math.Round(temp);
          break;
        case (0.1):
          temp = Math.Round(temp, 1);
          break;
        default:
          break;

      }
      if (temp > MaxCompliance)
      {
        temp = MaxCompliance;
      }
      else if (temp < MinCompliance)
      {
        temp = MinCompliance;
      }
      string temp2 = (1000 / temp).ToString(CultureInfo.InvariantCulture);

      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, temp2);
      }
    }
  }

  #endregion


  #region Advanced

  /// <summary>
  /// Passes the inductance flag through as raw text in both directions, with no parsing, rounding
  /// or validation.
  /// </summary>
  class UseInductanceFlag : LungModelParam
  {
    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Inductance"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }

    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(none)"; }
    }
    public override string VR3name
    {
      get { return "use_inductance_flag"; }
    }

    /// <summary>
    /// A null Max and Min mean this setting reports no numeric range.
    /// </summary>
    public override string Max
    {
      get { return null; }
    }

    public override string Min
    {
      get { return null; }
    }
    public override string StepSize
    {
      get { return "1"; }
    }

    public override bool Trendable
    {
      get { return false; }
    }

    protected override string ConvertToVariable()
    {
      return Vr3Helper.GetString(Module, VR3name);
    }

    protected override void ConvertToVR3(string value)
    {
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, value);
      }
    }
  }

  /// <summary>
  /// Passes the parabolic resistor flag through as raw text, unchecked, like the inductance flag.
  /// </summary>
  class ParabolicResistorFlag : LungModelParam
  {
    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Parabolic Resistor Flag"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }

    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(flag)"; }
    }
    public override string VR3name
    {
      get { return "parabolic_resistor_flag"; }
    }

    public override string Max
    {
      get { return null; }
    }

    public override string Min
    {
      get { return null; }
    }
    public override string StepSize
    {
      get { return "1"; }
    }

    public override bool Trendable
    {
      get { return false; }
    }

    protected override string ConvertToVariable()
    {
      return Vr3Helper.GetString(Module, VR3name);
    }

    protected override void ConvertToVR3(string value)
    {
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, value);
      }
    }
  }

  #endregion

  #region Special
  /// <summary>
  /// Reads and writes the VR3 value as raw text with no unit conversion or limits, even though the
  /// unit is liters. It is not trendable.
  /// </summary>
  class FunctionResidualCapacity : LungModelParam
  {
    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "Functional Residual Capacity"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }

    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(liters)"; }
    }
    public override string VR3name
    {
      get { return "function_residual_capacity"; }
    }

    public override string Max
    {
      get { return null; }
    }

    public override string Min
    {
      get { return null; }
    }
    public override string StepSize
    {
      get { return "1"; }
    }

    public override bool Trendable
    {
      get { return false; }
    }

    protected override string ConvertToVariable()
    {
      return Vr3Helper.GetString(Module, VR3name);
    }

    protected override void ConvertToVR3(string value)
    {
      if (!Vr3Helper.ignoreUpdates)
      {
        Vr3Helper.Set(Module, VR3name, value);
      }
    }
  }

  /// <summary>
  /// Switches the model between one and two compartments and resets all four branch resistances to
  /// match.
  /// </summary>
  class OneCompartmentModel : LungModelParam
  { // LungModel Node Settings; set this last--it overrides other settings!
    public override bool InEqualsOut
    {
      get { return true; }
    }

    public override string Name
    {
      get { return "One Compartment"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }

    public override bool OneCompartment
    {
      // Each access reads VR3 through Value. Convert.ToBoolean accepts only "true" or "false" in
      // any case and throws FormatException for other text.
      get { return Convert.ToBoolean(this.Value); }
    }
    public override string Unit
    {
      get { return "(bool)"; }
    }
    public override string VR3name
    {
      get { return "one_compartment"; }
    }

    public override string Max
    {
      get { return null; }
    }

    public override string Min
    {
      get { return null; }
    }
    public override string StepSize
    {
      get { return "1"; }
    }

    public override bool Trendable
    {
      get { return false; }
    }

    protected override string ConvertToVariable()
    {
      // Normalizes whatever VR3 holds to "True" or "False", so callers can compare the result
      // directly.
      return Convert.ToBoolean(Vr3Helper.GetString(Module, VR3name)).ToString();
    }

    protected override void ConvertToVR3(string value)
    {
      if (!Vr3Helper.ignoreUpdates)
      {

        // Both checks are case-insensitive. A null value throws at ToLower before anything is
        // written.
        if (value.ToLower() == "true" || value.ToLower() == "false")
        {
          Vr3Helper.Set(Module, VR3name, value);
        }
        else
        {
          // Rejected text is logged but not written, and the branch reset below still runs.
          Console.WriteLine("Error setting one_compartment to " + value.ToString());
        }

        // "false" (any case) sets the four branch resistances to "1". Any other text, including
        // rejected input, sets them to "0". The trachea keys are not touched.
        if (value.ToLower() == "false")
        {
          if (!Vr3Helper.moreToSet)
          {
            Vr3Helper.BeginSet();
            Vr3Helper.Set(Module, "r_left_in", "1");
            Vr3Helper.Set(Module, "r_left_out", "1");
            Vr3Helper.Set(Module, "r_right_in", "1");
            Vr3Helper.Set(Module, "r_right_out", "1");
            Vr3Helper.EndSet();
          }
          else
          {
            Vr3Helper.Set(Module, "r_left_in", "1");
            Vr3Helper.Set(Module, "r_left_out", "1");
            Vr3Helper.Set(Module, "r_right_in", "1");
            Vr3Helper.Set(Module, "r_right_out", "1");
          }
        }
        else
        {
          if (!Vr3Helper.moreToSet)
          {
            Vr3Helper.BeginSet();
            Vr3Helper.Set(Module, "r_left_in", "0");
            Vr3Helper.Set(Module, "r_left_out", "0");
            Vr3Helper.Set(Module, "r_right_in", "0");
            Vr3Helper.Set(Module, "r_right_out", "0");
            Vr3Helper.EndSet();
          }
          else
          {
            Vr3Helper.Set(Module, "r_left_in", "0");
            Vr3Helper.Set(Module, "r_left_out", "0");
            Vr3Helper.Set(Module, "r_right_in", "0");
            Vr3Helper.Set(Module, "r_right_out", "0");
          }

        }
      }
    }
  }

  /// <summary>
  /// Controls whether inspiratory and expiratory values must match. Turning it on copies the
  /// current inspiratory trachea resistance to the expiratory key.
  /// </summary>
  class InEqualsOutParam : LungModelParam
  {
    public override bool InEqualsOut
    {
      // Reads VR3 on each access and throws FormatException if the stored text is not a boolean
      // word.
      get { return Convert.ToBoolean(this.Value); }
    }
    public override string Name
    {
      get { return "In Equals Out"; }
    }

    public override string Module
    {
      get { return "(lung_model)"; }
    }
    public override bool OneCompartment
    {
      get { return false; }
    }
    public override string Unit
    {
      get { return "(bool)"; }
    }
    public override string VR3name
    {
      get { return "in_equal_out_parameters"; }
    }

    public override string Max
    {
      get { return null; }
    }

    public override string Min
    {
      get { return null; }
    }
    public override string StepSize
    {
      get { return "1"; }
    }

    public override bool Trendable
    {
      get { return false; }
    }

    protected override string ConvertToVariable()
    {
      return Convert.ToBoolean(Vr3Helper.GetString(Module, VR3name)).ToString();
    }

    protected override void ConvertToVR3(string value)
    {
      if (!Vr3Helper.ignoreUpdates)
      {
        if (value.ToLower() == "true" || value.ToLower() == "false")
        {
          Vr3Helper.Set(Module, VR3name, value);
        }
        else if (value == "0" || value == "1")
        {
          // "0" is written as False and "1" as True, passed as a bool rather than text. Any other
          // text is skipped without a message.
          Vr3Helper.Set(Module, VR3name, Convert.ToBoolean(Int32.Parse(value)));
        }
        // Any value other than "false" (any case), including "0" and unrecognized text, copies the
        // current r_trachea_in text to r_trachea_out. This happens after the flag write, and the
        // branch keys are not touched.
        if (value.ToLower() == "false")
        {
        }

        else
        {
          Vr3Helper.Set(Module, "r_trachea_out", Vr3Helper.GetString("(lung_model)", "r_trachea_in"));
        }
      }
    }
  }
  #endregion
  #endregion
  #endregion
}

/*
 * Models the spontaneous-breathing settings of a VR3 simulation as parameter objects, each bound
 * to one simulator variable. The constructor uses reflection to fill SpontBreath with one instance
 * of every concrete SpontBreathParam subclass, so adding a subclass is enough to register a
 * parameter. No Value is stored: reading it calls the subclass's ConvertToVariable, which queries
 * Vr3Helper and converts to display units, and writing it calls ConvertToVR3, which rounds, clamps
 * and converts back before calling Vr3Helper.Set. Timing parameters are kept in the simulator as
 * percentages of one breath whose length is 60 divided by breathing_rate, so their seconds shift
 * whenever the rate changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;

namespace AltaLor.SDK.DataModels
{
    /// <summary>
    /// Holds the live parameter list and a pressure profile; the parameter classes are nested, so
    /// outside code names them as SpontBreathData.Rate, SpontBreathData.SpontBreathParam and so on,
    /// as TransitionModel does.
    /// </summary>
    public class SpontBreathData
    {
        public static Mutex mutex = new Mutex(); // block to ensure single-threaded access to VR3.
        static System.Timers.Timer waitToWrite = new System.Timers.Timer(50);

        /// <summary>
        /// One instance per concrete parameter type, filled by the constructor; look items up by
        /// simulator variable name with GetSpontBreathItemById rather than by position.
        /// </summary>
        public List<SpontBreathParam> SpontBreath { get; set; }
        public List<Data> PressureProfile { get; set; }

        public SpontBreathData()
        {
            // Using the name of this class as the base class, finds all non-abstract classes
            // that inherit from this class, and adds an instance of each to the SpontBreath list.
            SpontBreath = new List<SpontBreathParam>();
            // Scans only the assembly that declares SpontBreathParam, keeps concrete subclasses,
            // and creates each through its parameterless constructor, which
            // Activator.CreateInstance requires. The list order is whatever GetTypes returns,
            // which is not a guaranteed order.
            foreach(var myType in Assembly.GetAssembly(typeof(SpontBreathParam)).GetTypes().Where(myType => myType.IsClass == true && myType.IsAbstract == false && myType.IsSubclassOf(typeof(SpontBreathParam))))
            {
                SpontBreath.Add((SpontBreathParam) Activator.CreateInstance(myType));
            }
            
            PressureProfile = new List<Data>();
        }

        #region SPONT BREATH PARAMETERS

        /// <summary>
        /// Base for one simulator-backed setting: subclasses supply fixed metadata and the two
        /// conversions, while the base adds the Value bridge, trending and randomization state,
        /// copy helpers and a completion event.
        /// </summary>
        public abstract class SpontBreathParam
        {
            // Subclasses must explicitly define these virtual properties.
            public abstract string Name { get; }
            /// <summary>
            /// Module and VR3name together address the simulator variable; every subclass here
            /// returns "(spont_breath)" for Module.
            /// </summary>
            public abstract string Module { get; }
            public abstract string Unit { get; }
            public abstract string VR3name { get; }
            public abstract string Max { get; }
            public abstract string Min { get; }
            public abstract string StepSize { get; }
            /// <summary>
            /// Every subclass here returns true.
            /// </summary>
            public abstract bool Trendable { get; }

            /// <summary>
            /// Each get performs a fresh simulator read and each set writes immediately, so two
            /// reads can differ if the simulator changed in between. Reads also refresh BaseValue
            /// in every subclass when neither Randomized nor Trending is set.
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

            public string LastValue { get; set; }

            // subclass must also explicitly define the methods that convert the VR3 values to variables and vice versa.
            protected abstract string ConvertToVariable();            
            protected abstract void ConvertToVR3(string value);

            #region Trending Service Variables

            /// <summary>
            /// While true, reads of Value leave BaseValue untouched.
            /// </summary>
            public bool Trending { get; set; }

            public string TrendEndValue { get; set; }
            public string TrendEndTime { get; set; }

            #endregion

            #region Randomization Service Variables

            public bool Randomized { get; set; }

            /// <summary>
            /// Tracks the last value read while neither Trending nor Randomized is set and keeps
            /// that value once either flag is on; Replace writes it back to the simulator as the
            /// live value.
            /// </summary>
            public string BaseValue { get; set; }

            public double RandomMin { get; set; }
            public double RandomMax { get; set; }

            public double? RandomAmplitude { get; set; }
            public int? RandomSeed { get; set; }
            /// <summary>
            /// Random is a reference type, so Replace and DeepCopy make both objects share one
            /// generator and draw from the same sequence.
            /// </summary>
            public Random RandomNumGenerator { get; set; }
            

            #endregion

            #region Parameter properties

            /// <summary>
            /// Instance fields with defaults, so each parameter object has its own copy. Rate
            /// clamps against MinRate and MaxRate, both muscle-pressure setters against MinPmus and
            /// MaxPmus, and several Max, Min and StepSize strings are formatted from these fields.
            /// </summary>
            public double MaxPmus = 50;
            public double MinPmus = 0;

            public double MaxRate = 55;
            public double MinRate = 3;
            
            public double MaxVt = 2000;

            /// <summary>
            /// PmusStep also selects the muscle-pressure rounding: exactly 1 rounds to whole
            /// numbers, exactly 0.5 rounds up to half steps, and any other value leaves input
            /// unrounded.
            /// </summary>
            public double PmusStep = 0.5;
            public double RateStep = 1;
            public double InspTimeStep = 0.1;
            public double VtStep = 1;
            #endregion

            #region Additional Methods

            /// <summary>
            /// Replaces current parameter with the provided parameter. Doesn't replace the name or VR3 variable name.
            /// </summary>
            /// <param name="param"></param>
            public void Replace(SpontBreathParam param)
            {
                // The write goes through this type's own ConvertToVR3, so its rounding and
                // clamping apply: a Rate source whose BaseValue is "60" writes 55 while BaseValue
                // is still copied as "60". The trending and randomization state is copied after
                // the write.
                this.Value = param.BaseValue;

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

            /// <summary>
            /// Returns a new instance of this exact class with values from the current instance.
            /// </summary>
            /// <returns></returns>
            public SpontBreathParam DeepCopy()
            {
                // The copy comes from the parameterless constructor, so its limit fields such as
                // MaxPmus and MaxRate, and LastValue, revert to their defaults rather than being
                // copied.
                var type = this.GetType();
                var argument = (SpontBreathParam)Activator.CreateInstance(type);

                // The copy reads the same simulator, so the value is written back through the
                // copy's setter only when the two readings differ.
                var currentValue = Value;
                // Reading this.Value can refresh this instance's BaseValue when it is neither
                // trending nor randomized; the copy's read always refreshes the copy's BaseValue,
                // because its flags are still false at this point.
                if (argument.Value != currentValue)
                {
                    argument.Value = currentValue;
                }
                argument.BaseValue = Value;

                argument.Trending = Trending;
                argument.TrendEndValue = TrendEndValue;
                argument.TrendEndTime = TrendEndTime;

                argument.Randomized = Randomized;
                // This later assignment replaces the earlier one, so the copy ends with this
                // instance's BaseValue rather than the live reading.
                argument.BaseValue = BaseValue;
                argument.RandomMin = RandomMin;
                argument.RandomMax = RandomMax;
                argument.RandomAmplitude = RandomAmplitude;
                argument.RandomSeed = RandomSeed;
                argument.RandomNumGenerator = RandomNumGenerator;
                
                return argument;
            }
            #endregion

            #region Event Declarations

            public event EventHandler SBTrendComplete;
            /// <summary>
            /// The null-conditional call makes raising with no subscribers a no-op; handlers
            /// receive this parameter as sender.
            /// </summary>
            public virtual void RaiseSBTrendComplete()
            {
                SBTrendComplete?.Invoke(this, EventArgs.Empty);
            }

            #endregion
        }

        /// <summary>
        /// Breaths per minute, stored without unit conversion; the timing classes below divide 60
        /// by this same simulator variable to get breath length in seconds.
        /// </summary>
        public class Rate : SpontBreathParam
        {
            public override string Name { get { return "Respiratory Rate"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(BPM)"; } }
            public override string VR3name { get { return "breathing_rate"; } }
            public override string Max { get { return MaxRate.ToString(); } }
            public override string Min { get { return MinRate.ToString(); } }
            public override string StepSize { get { return RateStep.ToString();  } }
            public override bool Trendable { get { return true; } }

            /// <summary>
            /// Returns the simulator number unchanged, formatted with the current culture; the same
            /// Randomized/Trending test guards BaseValue in every other override.
            /// </summary>
            protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                
                // Parsed with the invariant culture, so a dot is the decimal separator; Math.Round
                // then uses its default to-even rule, so 12.5 becomes 12 and 13.5 becomes 14,
                // before clamping: "2.4" gives 2, which is raised to MinRate 3.
                double convertedValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                
                convertedValue = Math.Round(convertedValue);

                if (convertedValue < MinRate)
                {
                    convertedValue = MinRate;
                }
                if(convertedValue > MaxRate)
                {
                    convertedValue = MaxRate;
                }

                Vr3Helper.Set(Module, VR3name, convertedValue);
            }
        }

        /// <summary>
        /// A percent read and written without unit conversion.
        /// </summary>
        public class PausePercent : SpontBreathParam
        {
            public override string Name { get { return "Pause Percent"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(percent)"; } }
            public override string VR3name { get { return "spont_pause_percent"; } }
            public override string Max { get { return "100"; } }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return "1"; } }
            public override bool Trendable { get { return true; } }

			protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                // The string is passed on unparsed, unrounded and unclamped, so the 0 to 100
                // limits in Max and Min hold only if the caller checks them.
                Vr3Helper.Set(Module, VR3name, value);
            }
        }

        /// <summary>
        /// Displayed as "Effort": inspiratory muscle pressure in cmH2O, with no unit conversion
        /// between display and simulator.
        /// </summary>
        public class InspMusclePressure : SpontBreathParam
        {
            public override string Name { get { return "Effort"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(cmH2O)"; } }
            public override string VR3name { get { return "spont_insp_pressure"; } }
            public override string Max { get { return MaxPmus.ToString(); } }
            public override string Min { get { return MinPmus.ToString(); } }
            public override string StepSize { get { return PmusStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                double convertedValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                // Exact comparisons on a double: with the default 0.5, 12.3 becomes ceiling(24.6)
                // = 25 half steps = 12.5, and 12.0 stays 12.0. Rounding happens before clamping,
                // so 50.2 rounds up to 50.5 and is then cut to MaxPmus 50.
                switch (PmusStep)
                {
                    case 1:
                        convertedValue = Math.Round(convertedValue);
                        break;
                    case 0.5:
                        convertedValue = Math.Ceiling(convertedValue/0.5)*0.5;
                        break;
                }
                if (convertedValue > MaxPmus)
                {
                    convertedValue = MaxPmus;
                }
                else
                {
                    if (convertedValue < MinPmus)
                    {
                        convertedValue = MinPmus;
                    }
                }

                Vr3Helper.Set(Module, VR3name, convertedValue);
            }
        }

        /// <summary>
        /// Same rounding and clamping as Effort, clamping with MaxPmus and MinPmus although Max and
        /// Min report fixed "50" and "0"; the two agree only while those fields keep their
        /// defaults.
        /// </summary>
        public class ExpMusclePressure : SpontBreathParam
        {
            public override string Name { get { return "Expiratory Muscle Pressure"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(cmH2O)"; } }
            public override string VR3name { get { return "spont_exp_pressure"; } }
            public override string Max { get { return "50"; } }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return PmusStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                double convertedValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                switch (PmusStep)
                {
                    case 1:
                        convertedValue = Math.Round(convertedValue);
                        break;
                    case 0.5:
                        convertedValue = Math.Ceiling(convertedValue / 0.5) * 0.5;
                        break;
                }
                if (convertedValue > MaxPmus)
                {
                    convertedValue = MaxPmus;
                }
                else
                {
                    if (convertedValue < MinPmus)
                    {
                        convertedValue = MinPmus;
                    }
                }

                // The pressure and, for any positive value, a zero insp_release are written inside
                // one BeginSet/EndSet pair; a zero pressure leaves insp_release unchanged.
                // insp_release is the variable behind the Passive E-Time parameter.
                Vr3Helper.BeginSet();
                Vr3Helper.Set(Module, VR3name, convertedValue);
                if(convertedValue > 0)
                {
                    Vr3Helper.Set(Module, "insp_release", 0);                    
                }
                Vr3Helper.EndSet();
            }
        }

        /// <summary>
        /// Shown as "Neural I-Time" in seconds but stored in insp_rise as a percentage of one
        /// breath.
        /// </summary>
        public class InspRise : SpontBreathParam
        {
            public override string Name { get { return "Neural I-Time"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(s)"; } }
            public override string VR3name { get { return "insp_rise"; } }
            /// <summary>
            /// Recomputed from the simulator on every read as the time left after all other phase
            /// percentages. Example: 20 breaths/min gives 3 s; release 10, hold 10, exp_rise 15,
            /// exp_hold 5 and exp_release 15 sum to 55 percent, leaving 45 percent or 1.35 s, which
            /// ToZero rounding cuts to 1.3, so the limit never exceeds the true remainder.
            /// </summary>
            public override string Max
            {
                get
                {
                    //Currently, breath duration is determined by Respiratory Rate and insp pace, so max I-time is the remainder of the breath
                    double breathDuration, respRate, releasePercent, holdPercent, ePace, ePercent;
                    double percent; //this is percentage used including exp_release and exp_hold

                    respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                    breathDuration = 60 / respRate; //Sec per breath
                    releasePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_release");
                    holdPercent = Vr3Helper.GetDouble("(spont_breath)", "insp_hold");
                    ePace = Vr3Helper.GetDouble("(spont_breath)", "exp_rise");
                    ePercent = Vr3Helper.GetDouble("(spont_breath)", "exp_hold");
                    var releasePercentExp = Vr3Helper.GetDouble("(spont_breath)", "exp_release");

                    percent = releasePercent + holdPercent + ePace + ePercent + releasePercentExp; //Add up all percentages
                    double maxTimeInSec = ((100d - percent) / 100d) * breathDuration;

                    return Convert.ToString(Math.Round(maxTimeInSec, 1, MidpointRounding.ToZero));
                }
            }
            public override string Min { get { return "0.1"; } }
            public override string StepSize { get { return InspTimeStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            /// <summary>
            /// Example: breathing_rate 20 gives 3 s per breath, and insp_rise 30 percent gives 0.9
            /// s; both the result and BaseValue are rounded to one decimal.
            /// </summary>
            protected override string ConvertToVariable()
            {
                double breathDuration, respRate, percent, returnValue;
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate");
                breathDuration = 60 / respRate;
                percent = (Vr3Helper.GetDouble(this.Module, VR3name) / 100d);
                returnValue = (breathDuration * percent);

                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(Math.Round(returnValue, 1));
                }
                return Convert.ToString(Math.Round(returnValue, 1));
            }            

            /// <summary>
            /// Clamps against the live Max and Min first; the input and limits are parsed with the
            /// current culture, and each Max access queries the simulator again. Example at 20
            /// breaths/min: "0.9" gives 0.9 / 3 × 100 = 30 percent.
            /// </summary>
            protected override void ConvertToVR3(string value)
            {
                if (Convert.ToDouble(value) > Convert.ToDouble(Max))
                {
                    value = Max;
                } else if (Convert.ToDouble(value) < Convert.ToDouble(Min))
                {
                    value = Min;
                }

                double respRate, breathDuration, percent;

                // Currently, breath duration is determined by Respiratory Rate and insp pace, so max I-time is the remainder of the breath
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                breathDuration = 60 / respRate; //Sec per breath                
                percent = (Convert.ToDouble(value) / breathDuration) * 100d; //shows insp rise as the percentage of the breath duration

                // Whole-percent rounding means the stored time can differ from the input: at 12
                // breaths/min (5 s), 0.12 s is 2.4 percent, stored as 2, and reads back as 0.1 s.
                percent = Math.Round(percent);

                Vr3Helper.Set(Module, VR3name, percent);
            }
        }

        /// <summary>
        /// Same conversion as Neural I-Time, applied to insp_hold, except that Max is not rounded,
        /// so it can carry many decimals and equals the exact remainder of the breath.
        /// </summary>
        public class InspHold : SpontBreathParam
        {
            public override string Name { get { return "Inspiratory Hold"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(s)"; } }
            public override string VR3name { get { return "insp_hold"; } }
            public override string Max
            {
                get
                {
                    //Currently, breath duration is determined by Respiratory Rate and insp pace, so max I-time is the remainder of the breath
                    double breathDuration, respRate, releasePercent, risePercent, ePace, ePercent;
                    double percent; //this is percentage used including exp_release and exp_hold

                    respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                    breathDuration = 60 / respRate; //Sec per breath
                    risePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_rise");
                    releasePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_release");
                    ePace = Vr3Helper.GetDouble("(spont_breath)", "exp_rise");
                    ePercent = Vr3Helper.GetDouble("(spont_breath)", "exp_hold");
                    var releasePercentExp = Vr3Helper.GetDouble("(spont_breath)", "exp_release");

                    percent = risePercent + releasePercent + ePace + ePercent + releasePercentExp; //Add up all percentages
                    double maxTimeInSec = ((100d - percent) / 100d) * breathDuration;

                    return Convert.ToString(maxTimeInSec);
                }
            }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return InspTimeStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            protected override string ConvertToVariable()
            {
                double breathDuration, respRate, percent, returnValue;
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate");
                breathDuration = 60 / respRate;
                percent = (Vr3Helper.GetDouble(this.Module, VR3name) / 100d);
                returnValue = (breathDuration * percent);

                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(Math.Round(returnValue, 1));
                }
                return Convert.ToString(Math.Round(returnValue, 1));
            }
            protected override void ConvertToVR3(string value)
            {
                if (Convert.ToDouble(value) > Convert.ToDouble(Max))
                {
                    value = Max;
                }
                else if (Convert.ToDouble(value) < Convert.ToDouble(Min))
                {
                    value = Min;
                }

                double respRate, breathDuration, percent;

                // Currently, breath duration is determined by Respiratory Rate and insp pace, so max I-time is the remainder of the breath
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                breathDuration = 60 / respRate; //Sec per breath                
                percent = (Convert.ToDouble(value) / breathDuration) * 100d; //shows insp hold as the percentage of the breath duration

                percent = Math.Round(percent);

                Vr3Helper.Set(Module, VR3name, percent);
            }
        }        

        /// <summary>
        /// Shown as "Passive E-Time" but stored in insp_release as a percentage of one breath.
        /// </summary>
        public class InspRelease : SpontBreathParam
        {
            public override string Name { get { return "Passive E-Time"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(s)"; } }
            public override string VR3name { get { return "insp_release"; } }
            public override string Max
            {
                get
                {
                    //Currently, breath duration is determined by Respiratory Rate and insp pace, so max I-time is the remainder of the breath
                    double breathDuration, respRate, risePercent, holdPercent, ePace, ePercent;
                    double percent; //this is percentage used including exp_release and exp_hold

                    respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                    breathDuration = 60 / respRate; //Sec per breath
                    risePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_rise");
                    holdPercent = Vr3Helper.GetDouble("(spont_breath)", "insp_hold");
                    ePace = Vr3Helper.GetDouble("(spont_breath)", "exp_rise");
                    ePercent = Vr3Helper.GetDouble("(spont_breath)", "exp_hold");
                    var releasePercentExp = Vr3Helper.GetDouble("(spont_breath)", "exp_release");

                    percent = risePercent + holdPercent + ePace + ePercent + releasePercentExp; //Add up all percentages
                    double maxTimeInSec = ((100d - percent) / 100d) * breathDuration;

                    return Convert.ToString(Math.Round(maxTimeInSec, 1, MidpointRounding.ToZero));
                }
            }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return InspTimeStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            /// <summary>
            /// BaseValue keeps the unrounded seconds, while the returned text is rounded to one
            /// decimal: at 12 breaths/min, 25.5 percent gives about 1.275 in BaseValue and "1.3"
            /// returned.
            /// </summary>
            protected override string ConvertToVariable()
            {
                double respRate, breathDuration, percent, returnValue;
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate");
                breathDuration = 60 / respRate;
                percent = (Vr3Helper.GetDouble(this.Module, VR3name) / 100d);

                returnValue = (breathDuration * percent);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                returnValue = Math.Round(returnValue, 1);
                return Convert.ToString(returnValue);
            }
            
            /// <summary>
            /// No clamping, and the percent keeps one decimal instead of a whole number: at 12
            /// breaths/min, "1.3" becomes 1.3 / 5 × 100 = 26.0 percent.
            /// </summary>
            protected override void ConvertToVR3(string value)
            {
                double respRate, breathDuration, percent;

                // Currently, breath duration is determined by Respiratory Rate and insp pace
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                breathDuration = 60 / respRate; //Sec per breath                
                percent = (Convert.ToDouble(value) / breathDuration) * 100d; //shows insp release as the percentage of the breath duration
                percent = Math.Round(percent, 1);

                Vr3Helper.Set(Module, VR3name, percent);
            }
        }

        /// <summary>
        /// Shown as "Active E-Time": one time in seconds spread evenly across the two simulator
        /// variables exp_rise and exp_release.
        /// </summary>
        public class ActiveExhalation : SpontBreathParam
        {
            public override string Name { get { return "Active E-Time"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(s)"; } }
            public override string VR3name { get { return "exp_rise"; } }
            /// <summary>
            /// Subtracts only the three inspiratory percentages, so exp_hold and this parameter's
            /// own exp_rise and exp_release do not lower the limit.
            /// </summary>
            public override string Max
            {
                get
                {
                    //Currently, breath duration is determined by Respiratory Rate and insp pace, so max E-time is the remainder of the breath
                    double breathDuration, respRate, releasePercent, holdPercent, risePercent;
                    double percent; //this is percentage used by the inspiratory phases

                    respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                    breathDuration = 60 / respRate; //Sec per breath
                    risePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_rise");
                    holdPercent = Vr3Helper.GetDouble("(spont_breath)", "insp_hold");
                    releasePercent = Vr3Helper.GetDouble("(spont_breath)", "insp_release");
                    
                    percent = risePercent + holdPercent + releasePercent; //Add up all percentages
                    double maxTimeInSec = ((100d - percent) / 100d) * breathDuration;

                    return Convert.ToString(Math.Round(maxTimeInSec, 1, MidpointRounding.ToZero));
                }
            }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return InspTimeStep.ToString(); } }
            public override bool Trendable { get { return true; } }

            /// <summary>
            /// Reads the sum of exp_rise and exp_release, matching the even split written by
            /// ConvertToVR3; BaseValue gets the unrounded seconds and the return value one decimal.
            /// </summary>
            protected override string ConvertToVariable()
            {
                double respRate, breathDuration, percent, returnValue;
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate");
                breathDuration = 60 / respRate;
                percent = (Vr3Helper.GetDouble(this.Module, "exp_rise")+Vr3Helper.GetDouble(this.Module, "exp_release")) / 100d;
                returnValue = (breathDuration * percent);

                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(Math.Round(returnValue,1));
            }
            protected override void ConvertToVR3(string value)
            {
                double respRate, breathDuration, percent;

                // Currently, breath duration is determined by Respiratory Rate and insp pace
                respRate = Vr3Helper.GetDouble("(spont_breath)", "breathing_rate"); //breaths per min
                breathDuration = 60 / respRate; //Sec per breath                
                // Example at 12 breaths/min (5 s): "2" gives 2 / 5 × 100 / 2 = 20, so both
                // variables are set to 20, and the getter reads back 40 percent of 5 s = 2 s.
                percent = (Convert.ToDouble(value) / breathDuration) * 100d / 2; //half of the active exhalation as the percentage of the breath duration
                percent = Math.Round(percent, 1);

                // Both halves are written inside one BeginSet/EndSet pair, with no clamping
                // against Max or Min.
                Vr3Helper.BeginSet();
                Vr3Helper.Set(Module, VR3name, percent);
                Vr3Helper.Set(Module, "exp_release", percent);
                Vr3Helper.EndSet();
                
            }
        }

        /// <summary>
        /// A percent passed through like Pause Percent; Neural I-Time, Inspiratory Hold and Passive
        /// E-Time subtract it when computing their Max.
        /// </summary>
        public class ExpHold : SpontBreathParam
        {
            public override string Name { get { return "Expiratory Hold Percent"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(percent)"; } }
            public override string VR3name { get { return "exp_hold"; } }
            public override string Max { get { return "100"; } }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return "1"; } }
            public override bool Trendable { get { return true; } }

            protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                Vr3Helper.Set(Module, VR3name, value);
            }
        }

        /// <summary>
        /// Writes exp_release directly, which Active E-Time also writes and reads, so setting
        /// either parameter changes what the other reports.
        /// </summary>
        public class ExpRelease : SpontBreathParam
        {
            public override string Name { get { return "Expiratory Release Percent"; } }
            public override string Module { get { return "(spont_breath)"; } }
            public override string Unit { get { return "(percent)"; } }
            public override string VR3name { get { return "exp_release"; } }
            public override string Max { get { return "100"; } }
            public override string Min { get { return "0"; } }
            public override string StepSize { get { return "1"; } }
            public override bool Trendable { get { return true; } }

            protected override string ConvertToVariable()
            {
                double returnValue = Vr3Helper.GetDouble(this.Module, VR3name);
                if (!(Randomized || Trending))
                {
                    BaseValue = Convert.ToString(returnValue);
                }
                return Convert.ToString(returnValue);
            }

            protected override void ConvertToVR3(string value)
            {
                Vr3Helper.Set(Module, VR3name, value);
            }
        }
        #endregion

        /// <summary>
        /// One point of PressureProfile: a time and a pressure, with no units fixed by this class.
        /// </summary>
        public class Data
        {
            public double Time { get; set; }
            public double Pressure { get; set; }
        }

        /// <summary>
        /// A plain settable record with a parameterless constructor; nothing in this class reads or
        /// writes the simulator.
        /// </summary>
        public class SpontBreathRand
        {
            public string Module { get; set; } //Set module for Insp_time or Neuro_insp_time
            public string Name { get; set; }
            public double Amplitude { get; set; }

            public SpontBreathRand() { }
        }

        /// <summary>
        /// Same shape as SpontBreathRand, with no simulator access of its own.
        /// </summary>
        public class LungModelRand
        {
            public string Module { get; set; }
            public string Name { get; set; }
            public double Amplitude { get; set; }

            public LungModelRand() { }
        }

        /// <summary>
        /// Matches on VR3name, the simulator variable name such as "breathing_rate", not on the
        /// display Name; List.Find returns the first match, or null when none matches.
        /// </summary>
        public static SpontBreathParam GetSpontBreathItemById(List<SpontBreathParam> dataModel, string parameterId)
        {
            if (dataModel == null) throw new NullReferenceException("Provided empty vent setting list.");

            return dataModel.Find(e => e.VR3name == parameterId);
        }
    }
}

// Stand-in for the Pulse physiology engine's units (Pulse.CDM). Only the units the SDK names;
// a unit is its text form, and values are never converted between units.
namespace Pulse.CDM
{
    public class Unit
    {
        private readonly string _text;

        protected Unit(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public class FrequencyUnit : Unit
    {
        public static readonly FrequencyUnit Per_min = new("1/min");
        private FrequencyUnit(string text) : base(text) { }
        public static FrequencyUnit FromString(string text) => text == Per_min.ToString() ? Per_min : new(text);
    }

    public class PressureUnit : Unit
    {
        public static readonly PressureUnit cmH2O = new("cmH2O");
        private PressureUnit(string text) : base(text) { }
        public static PressureUnit FromString(string text) => text == cmH2O.ToString() ? cmH2O : new(text);
    }

    public class VolumeUnit : Unit
    {
        public static readonly VolumeUnit mL = new("mL");
        private VolumeUnit(string text) : base(text) { }
        public static VolumeUnit FromString(string text) => text == mL.ToString() ? mL : new(text);
    }

    public class TimeUnit : Unit
    {
        public static readonly TimeUnit s = new("s");
        private TimeUnit(string text) : base(text) { }
        public static TimeUnit FromString(string text) => text == s.ToString() ? s : new(text);
    }

    public class VolumePerTimeUnit : Unit
    {
        public static readonly VolumePerTimeUnit L_Per_min = new("L/min");
        private VolumePerTimeUnit(string text) : base(text) { }
        public static VolumePerTimeUnit FromString(string text) => text == L_Per_min.ToString() ? L_Per_min : new(text);
    }

    public class VolumePerPressureUnit : Unit
    {
        public static readonly VolumePerPressureUnit mL_Per_cmH2O = new("mL/cmH2O");
        private VolumePerPressureUnit(string text) : base(text) { }
    }

    public class PressureTimePerVolumeUnit : Unit
    {
        public static readonly PressureTimePerVolumeUnit cmH2O_s_Per_L = new("cmH2O s/L");
        private PressureTimePerVolumeUnit(string text) : base(text) { }
    }
}

// Stand-in for the Pulse physiology engine's scalars, ventilator actions and respiratory
// mechanics (Pulse.CDM). Each object keeps what it is given under the name of its Get/Set member,
// so the stand-in engine can read the values back and ToString can list them.
using System.Runtime.CompilerServices;

namespace Pulse.CDM
{
    public class SEScalar
    {
        /// <summary>
        /// Only code in this assembly can read the value here, unlike Pulse's SEScalar, which gives
        /// it back through a public GetValue.
        /// </summary>
        internal double Value { get; private protected set; } = double.NaN;

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class SEScalar0To1 : SEScalar
    {
        public void SetValue(double value)
        {
            Value = value;
        }
    }

    public class SEScalarQuantity<TUnit> : SEScalar where TUnit : Unit
    {
        internal TUnit? Unit { get; private set; }

        /// <summary>
        /// The unit is only kept beside the number and nothing converts it, unlike Pulse's
        /// SEScalarQuantity, whose GetValue returns the value in whatever unit it is asked for.
        /// </summary>
        public void SetValue(double value, TUnit? unit)
        {
            Value = value;
            Unit = unit;
        }

        public override string ToString() => base.ToString() + " " + Unit;
    }

    /// <summary>
    /// Keeps values by name: GetX()/SetX(v) store under "X".
    /// </summary>
    public abstract class SEProperties
    {
        private readonly Dictionary<string, object> _properties = new();

        protected T Property<T>([CallerMemberName] string member = "") where T : new()
        {
            string name = member.Substring(3);
            if (!_properties.TryGetValue(name, out object? property))
            {
                property = new T();
                _properties[name] = property;
            }
            return (T)property;
        }

        protected void Set(object value, [CallerMemberName] string member = "")
        {
            _properties[member.Substring(3)] = value;
        }

        internal T? Kept<T>(string name) => _properties.TryGetValue(name, out object? value) && value is T t ? t : default;

        /// <summary>The numbers set so far, by name.</summary>
        internal Dictionary<string, double> Values()
        {
            return _properties.Where(p => p.Value is SEScalar s && !double.IsNaN(s.Value))
                .ToDictionary(p => p.Key, p => ((SEScalar)p.Value).Value);
        }

        public override string ToString()
        {
            return GetType().Name + " { " + string.Join(", ", _properties.Select(p => p.Key + ": " + p.Value)) + " }";
        }
    }

    public abstract class SEAction : SEProperties
    {
    }

    /// <summary>
    /// A ventilator mode; processing one replaces the ventilator's settings.
    /// </summary>
    public abstract class SEMechanicalVentilatorMode : SEAction
    {
        public void SetConnection(eSwitch connection) => Set(connection);
        public SEScalar0To1 GetFractionInspiredOxygen() => Property<SEScalar0To1>();
        public SEScalarQuantity<PressureUnit> GetPositiveEndExpiredPressure() => Property<SEScalarQuantity<PressureUnit>>();
        public SEScalarQuantity<TimeUnit> GetSlope() => Property<SEScalarQuantity<TimeUnit>>();
    }

    public class SEMechanicalVentilatorVolumeControl : SEMechanicalVentilatorMode
    {
        public void SetMode(eMechanicalVentilator_VolumeControlMode mode) => Set(mode);
        public void SetInspirationWaveform(eDriverWaveform waveform) => Set(waveform);
        public SEScalarQuantity<VolumeUnit> GetTidalVolume() => Property<SEScalarQuantity<VolumeUnit>>();
        public SEScalarQuantity<TimeUnit> GetInspiratoryPeriod() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<FrequencyUnit> GetRespirationRate() => Property<SEScalarQuantity<FrequencyUnit>>();
        public SEScalarQuantity<VolumePerTimeUnit> GetFlow() => Property<SEScalarQuantity<VolumePerTimeUnit>>();
        public SEScalarQuantity<PressureUnit> GetInspirationPatientTriggerPressure() => Property<SEScalarQuantity<PressureUnit>>();
        public SEScalarQuantity<VolumePerTimeUnit> GetInspirationPatientTriggerFlow() => Property<SEScalarQuantity<VolumePerTimeUnit>>();
    }

    public class SEMechanicalVentilatorPressureControl : SEMechanicalVentilatorMode
    {
        public void SetMode(eMechanicalVentilator_PressureControlMode mode) => Set(mode);
        public void SetInspirationWaveform(eDriverWaveform waveform) => Set(waveform);
        public SEScalarQuantity<TimeUnit> GetInspiratoryPeriod() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<PressureUnit> GetInspiratoryPressure() => Property<SEScalarQuantity<PressureUnit>>();
        public SEScalarQuantity<FrequencyUnit> GetRespirationRate() => Property<SEScalarQuantity<FrequencyUnit>>();
        public SEScalarQuantity<PressureUnit> GetInspirationPatientTriggerPressure() => Property<SEScalarQuantity<PressureUnit>>();
        public SEScalarQuantity<VolumePerTimeUnit> GetInspirationPatientTriggerFlow() => Property<SEScalarQuantity<VolumePerTimeUnit>>();
    }

    public class SEMechanicalVentilatorContinuousPositiveAirwayPressure : SEMechanicalVentilatorMode
    {
        public SEScalarQuantity<PressureUnit> GetDeltaPressureSupport() => Property<SEScalarQuantity<PressureUnit>>();
    }

    public class SEMechanicalVentilatorHold : SEAction
    {
        public void SetState(eSwitch state) => Set(state);
        public void SetAppliedRespiratoryCycle(eAppliedRespiratoryCycle cycle) => Set(cycle);
    }

    public class SERespiratoryMechanicsConfiguration : SEAction
    {
        private readonly SERespiratoryMechanics _settings = new();

        public void SetMergeType(eMergeType mergeType) => Set(mergeType);

        public SERespiratoryMechanics GetSettings() => _settings;

        public override string ToString() => base.ToString() + " " + _settings;
    }

    public class SERespiratoryMechanics : SEProperties
    {
        public void SetActive(eSwitch active) => Set(active);
        public void SetDefaultType(eDefaultType defaultType) => Set(defaultType);

        public SEScalarQuantity<PressureTimePerVolumeUnit> GetUpperInspiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();
        public SEScalarQuantity<PressureTimePerVolumeUnit> GetUpperExpiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();
        public SEScalarQuantity<PressureTimePerVolumeUnit> GetLeftInspiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();
        public SEScalarQuantity<PressureTimePerVolumeUnit> GetLeftExpiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();
        public SEScalarQuantity<PressureTimePerVolumeUnit> GetRightInspiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();
        public SEScalarQuantity<PressureTimePerVolumeUnit> GetRightExpiratoryResistance() => Property<SEScalarQuantity<PressureTimePerVolumeUnit>>();

        public SECurve GetLeftComplianceCurve() => Property<SECurve>();
        public SECurve GetRightComplianceCurve() => Property<SECurve>();

        public SEScalarQuantity<PressureUnit> GetInspiratoryPeakPressure() => Property<SEScalarQuantity<PressureUnit>>();
        public SEScalarQuantity<PressureUnit> GetExpiratoryPeakPressure() => Property<SEScalarQuantity<PressureUnit>>();

        public SEScalarQuantity<TimeUnit> GetInspiratoryRiseTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetInspiratoryHoldTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetInspiratoryReleaseTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetInspiratoryToExpiratoryPauseTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetExpiratoryRiseTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetExpiratoryHoldTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetExpiratoryReleaseTime() => Property<SEScalarQuantity<TimeUnit>>();
        public SEScalarQuantity<TimeUnit> GetResidueTime() => Property<SEScalarQuantity<TimeUnit>>();
    }

    public class SECurve
    {
        private readonly List<SESegmentConstant> _segments = new();

        public SESegmentConstant AddConstantSegment()
        {
            SESegmentConstant segment = new();
            _segments.Add(segment);
            return segment;
        }

        public override string ToString() => "[" + string.Join(", ", _segments) + "]";
    }

    public class SESegmentConstant : SEProperties
    {
        public SEScalarQuantity<VolumeUnit> GetBeginVolume() => Property<SEScalarQuantity<VolumeUnit>>();
        public SEScalarQuantity<VolumeUnit> GetEndVolume() => Property<SEScalarQuantity<VolumeUnit>>();
        public SEScalarQuantity<VolumePerPressureUnit> GetCompliance() => Property<SEScalarQuantity<VolumePerPressureUnit>>();
    }
}

/*
 * Classes shaped to deserialize a JSON scenario made of an intubation action, equipment actions
 * that set volume control and a leak, and a time advance. Json.NET maps JSON properties onto these
 * classes by name, matching case-insensitively by default. It ignores JSON members that have no
 * matching property. The numbered class names, such as Scalartime4 to Scalartime8 and Action1 to
 * Action4, only keep apart classes of the same shape that are nested in different places.
 */
using Newtonsoft.Json.Linq;
using System;

namespace AltaLor.SDK.DataModels.VirtualVentilator.SampleData.Healthy_VC_AC
{
    public class Expiratoryrisetime
    {
        public Scalartime4 ScalarTime { get; set; }
    }

    /// <summary>
    /// Scalartime4, Scalartime5 and Scalartime6 have a Unit but no Value, so any number given at
    /// those spots in the JSON is not kept.
    /// </summary>
    public class Scalartime4
    {
        public string Unit { get; set; }
    }

    public class Expiratoryholdtime
    {
        public Scalartime5 ScalarTime { get; set; }
    }

    public class Scalartime5
    {
        public string Unit { get; set; }
    }

    public class Expiratoryreleasetime
    {
        public Scalartime6 ScalarTime { get; set; }
    }

    public class Scalartime6
    {
        public string Unit { get; set; }
    }

    /// <summary>
    /// Type is kept as plain text. The nested action is an empty class, so only the fact that the
    /// action is present survives deserialization.
    /// </summary>
    public class Intubation
    {
        public Patientaction2 PatientAction { get; set; }
        public string Type { get; set; }
    }

    public class Patientaction2
    {
        public Action1 Action { get; set; }
    }

    /// <summary>
    /// Empty, like Action2 to Action4. Any JSON object at this spot becomes an empty instance, and
    /// its members are dropped.
    /// </summary>
    public class Action1
    {
    }

    public class Equipmentaction
    {
        public Mechanicalventilatorvolumecontrol MechanicalVentilatorVolumeControl { get; set; }
        public Mechanicalventilatorleak MechanicalVentilatorLeak { get; set; }
    }

    /// <summary>
    /// Each setting wraps its number in a scalar object, mirroring the JSON nesting; reading the
    /// tidal volume takes TidalVolume.ScalarVolume.Value.
    /// </summary>
    public class Mechanicalventilatorvolumecontrol
    {
        public Mechanicalventilatormode MechanicalVentilatorMode { get; set; }
        public Flow Flow { get; set; }
        public Fractioninspiredoxygen FractionInspiredOxygen { get; set; }
        public Inspiratoryperiod InspiratoryPeriod { get; set; }
        public Positiveendexpiredpressure PositiveEndExpiredPressure { get; set; }
        public Respirationrate RespirationRate { get; set; }
        public Tidalvolume TidalVolume { get; set; }
    }

    /// <summary>
    /// Connection is a plain string, and the ventilator action below it carries no data once
    /// deserialized.
    /// </summary>
    public class Mechanicalventilatormode
    {
        public Mechanicalventilatoraction MechanicalVentilatorAction { get; set; }
        public string Connection { get; set; }
    }

    public class Mechanicalventilatoraction
    {
        public Equipmentaction1 EquipmentAction { get; set; }
    }

    public class Equipmentaction1
    {
        public Action2 Action { get; set; }
    }

    public class Action2
    {
    }

    public class Flow
    {
        public Scalarvolumepertime ScalarVolumePerTime { get; set; }
    }

    /// <summary>
    /// Value is an int here and in every other scalar class except the two 0-to-1 ones, so these
    /// settings hold whole numbers only.
    /// </summary>
    public class Scalarvolumepertime
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Fractioninspiredoxygen
    {
        public Scalar0to1 Scalar0To1 { get; set; }
    }

    /// <summary>
    /// A float Value for a fraction between 0 and 1; Scalar0to11, used by the leak severity, has
    /// the same shape.
    /// </summary>
    public class Scalar0to1
    {
        public float Value { get; set; }
    }

    public class Inspiratoryperiod
    {
        public Scalartime7 ScalarTime { get; set; }
    }

    public class Scalartime7
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Positiveendexpiredpressure
    {
        public Scalarpressure2 ScalarPressure { get; set; }
    }

    public class Scalarpressure2
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Respirationrate
    {
        public Scalarfrequency ScalarFrequency { get; set; }
    }

    public class Scalarfrequency
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Tidalvolume
    {
        public Scalarvolume4 ScalarVolume { get; set; }
    }

    public class Scalarvolume4
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// Severity is the only leak data that is kept, because its action class is empty.
    /// </summary>
    public class Mechanicalventilatorleak
    {
        public Mechanicalventilatoraction1 MechanicalVentilatorAction { get; set; }
        public Severity Severity { get; set; }
    }

    public class Mechanicalventilatoraction1
    {
        public Equipmentaction2 EquipmentAction { get; set; }
    }

    public class Equipmentaction2
    {
        public Action3 Action { get; set; }
    }

    public class Action3
    {
    }

    public class Severity
    {
        public Scalar0to11 Scalar0To1 { get; set; }
    }

    public class Scalar0to11
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// Time holds how far to advance, as a Value with its Unit; the Action is empty.
    /// </summary>
    public class Advancetime
    {
        public Action4 Action { get; set; }
        public Time Time { get; set; }
    }

    public class Action4
    {
    }

    public class Time
    {
        public Scalartime8 ScalarTime { get; set; }
    }

    public class Scalartime8
    {
        public int Value { get; set; }
        public string Unit { get; set; }
    }
}

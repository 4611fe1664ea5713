/*
 * Holds monitor, ventilator and investigation data. TrendModel binds a trend to a lung-model or
 * spontaneous-breathing parameter picked by its Module string. Each write to CurrentValue copies
 * the value into that parameter. Once the value reaches EndValue in the direction set by
 * BeginValue, the write also clears the parameter's Trending flag and raises TrendComplete.
 * TrendModel's timing properties are recomputed from the wall clock on every read, using
 * TrendStarted and PauseTime. TruMonitorData holds parameter, waveform and visibility entries
 * keyed by a type string and compares them entry by entry, WaveformDescriptions sorts waveform
 * options into four lists by type, and the other classes are data holders.
 */
using Pulse.CDM;
using System;
using System.Collections.Generic;
using System.Linq;
using static AltaLor.SDK.DataModels.LungModelData;
using static AltaLor.SDK.DataModels.SpontBreathData;

namespace AltaLor.SDK.DataModels
{
    //this class represents a trend that has been loaded into the vr3.
    //when DecoupleParams is called, a real-time parameter is pegged
    //To follow a Trend, and when the trend is complete, the parameter returns to its default value.
    public class TrendModel
    {
        /// <summary>
        /// Raised from the CurrentValue setter once the value reaches EndValue, and from StopTrend.
        /// When no handler is attached, raising it does nothing.
        /// </summary>
        public event EventHandler? TrendComplete;
        /// <summary>
        /// Selects the parameter object that EndValue and CurrentValue use. "(lung_model)" uses
        /// LungModelParam and "(spont_breath)" uses SpontBreathParam, while "vitalSign" or any
        /// other string reads as 0 and ignores writes. Matching is exact and case-sensitive.
        /// </summary>
        public string Module { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The constructors assign neither parameter object. The one matching Module must be set
        /// before CurrentValue is read or written, because both accessors dereference it without a
        /// null check.
        /// </summary>
        public LungModelData.LungModelParam LungModelParam { get; set; }
        public SpontBreathData.SpontBreathParam SpontBreathParam { get; set; }
        public TruMonitorData VitalSign { get; set; }
        public TrendType Type { get; set; }
        public double SlopeOrRatio { get; set; }
        public double TotalTrendTime { get; set; }
        /// <summary>
        /// Seconds remaining, recomputed on each read as TotalTrendTime minus wall-clock seconds
        /// since TrendStarted plus PauseTime; e.g. 60 total, 20 s elapsed and 5 s paused give 45.
        /// It is not clamped, so it goes negative once the trend overruns. The empty setter
        /// discards any assigned value, including the one the constructors assign.
        /// </summary>
        public double TrendTimeLeft
        {
            get
            {
                return TotalTrendTime - (DateTime.Now - TrendStarted).TotalSeconds + PauseTime;
            }
            set
            {
            }
        }
        private double _endValue;
        public double EndValue 
        {
            get { return _endValue; } 
            set 
            {
                if (LungModelParam != null && SpontBreathParam != null)
                {
                    double max = 0;
                    switch (Module)
                    {
                        case "(lung_model)":
                            max = Convert.ToDouble(LungModelParam.Max);
                            break;
                        case "(spont_breath)":
                            max = Convert.ToDouble(SpontBreathParam.Max);
                            break;
                    }
                    if (value > max)
                    {
                        _endValue = max;
                    }
                    else
                    {
                        _endValue = value;
                    }
                }
                else
                {
                    _endValue = value;
                }
            } 
        }
        /// <summary>
        /// Starting value that sets the trend's direction in the CurrentValue setter. The
        /// constructors leave it at 0, so if it is never assigned, every non-negative EndValue is
        /// treated as an upward trend.
        /// </summary>
        public double BeginValue { get; set; }
        public double CurrentValue 
        { 
            get 
            {
                switch (Module)
                {
                    case "(lung_model)":
                        return Convert.ToDouble(LungModelParam.Value);
                        
                    case "(spont_breath)":
                        return Convert.ToDouble(SpontBreathParam.Value);
                        
                    case "vitalSign":
                        //no current value for vital signs
                        return 0;
                        
                    default:
                        return 0;
                }
            }
            set 
            {
                switch (Module)
                {
                    case "(lung_model)":
                            // A trend whose EndValue lies at or above its BeginValue completes
                            // once the value reaches EndValue from below; one whose EndValue lies
                            // at or below it completes once the value falls to EndValue. With
                            // EndValue equal to BeginValue any value completes at once. The value
                            // is still written below, so the final step lands on the parameter.
                            if ((value >= EndValue && EndValue >= BeginValue) || (value <= EndValue && EndValue <= BeginValue))
                                //we've gone too far unless the trend was just set, stop the trend.
                            {
                                // Trending is cleared before the event fires, so handlers already
                                // see the parameter as no longer trending; the completing value
                                // itself is written only after the handlers return.
                                LungModelParam.Trending = false;
                                TrendComplete?.Invoke(this, EventArgs.Empty);
                            }
                            // double.ToString() uses the current culture, so the stored string
                            // follows that culture's decimal separator.
                            LungModelParam.Value = value.ToString();
                        break;
                    case "(spont_breath)":
                            // Same completion test as the lung-model branch. With BeginValue 10
                            // and EndValue 20, writing 15 matches neither clause, and writing 20
                            // or 21 matches the first. With BeginValue 20 and EndValue 10, writing
                            // 12 does not match, and writing 9 does. Each later write that still
                            // matches raises TrendComplete again.
                            if ((value >= EndValue && EndValue >= BeginValue) || (value <= EndValue && EndValue <= BeginValue))
                            //we've gone too far unless the trend was just set, stop the trend.
                            {
                                SpontBreathParam.Trending = false;
                                TrendComplete?.Invoke(this, EventArgs.Empty);
                            }
                            SpontBreathParam.Value = value.ToString();
                        break;
                    // Vital-sign trends have no bound parameter, so writes are dropped and this
                    // setter raises no completion event for them; StopTrend is the only path that
                    // raises it for such a trend.
                    case "vitalSign":
                        //do not support decoupling vital signs
                        break;
                    default:
                        break;
                }
            } 
        }
        /// <summary>
        /// Local wall-clock start time, set by the constructors. TimeInTrend and TrendTimeLeft both
        /// measure from it, so reassigning it restarts the trend's clock.
        /// </summary>
        public DateTime TrendStarted { get; set; }
        /// <summary>
        /// Elapsed seconds minus PauseTime; e.g. 20 s since TrendStarted with 5 s paused gives 15.
        /// Added to TrendTimeLeft it gives TotalTrendTime, apart from the small gap between the two
        /// clock reads. The setter discards its value.
        /// </summary>
        public double TimeInTrend 
        { 
            get 
            { 
                return (DateTime.Now - TrendStarted).TotalSeconds - PauseTime; 
            }
            set 
            { 
                
            }
        }

        /// <summary>
        /// Paused seconds. TimeInTrend subtracts this value and TrendTimeLeft adds it, so raising
        /// it lowers one and raises the other by the same amount. The constructors start it at 0.
        /// </summary>
        public double PauseTime { get; set; }

        /// <summary>
        /// Starts the trend clock at construction; BeginValue, SlopeOrRatio and both parameter
        /// objects are not set here.
        /// </summary>
        public TrendModel(string module, string name, TrendType type, double totalTrendTime, double endValue)
        {
            Module = module;
            Name = name;
            Type = type;
            
            TotalTrendTime = totalTrendTime;
            TrendTimeLeft = TotalTrendTime;
            TrendStarted = DateTime.Now;
            EndValue = endValue;

            PauseTime = 0;

        }

        /// <summary>
        /// Same as the TrendType overload. The int is cast to TrendType without a range check, so
        /// an undefined number is kept as it is.
        /// </summary>
        public TrendModel(string module, string name, int type, double totalTrendTime, double endValue)
        {
            Module = module;
            Name = name;
            Type = (TrendType)type;

            TotalTrendTime = totalTrendTime;
            TrendTimeLeft = TotalTrendTime;
            TrendStarted = DateTime.Now;
            EndValue = endValue;

            PauseTime = 0;

        }

        /// <summary>
        /// Raises TrendComplete without clearing the parameter's Trending flag or changing its
        /// value, unlike completion through the CurrentValue setter.
        /// </summary>
        public void StopTrend()
        {
            TrendComplete?.Invoke(this, EventArgs.Empty);
        }

    }

    /// <summary>
    /// Snapshot of monitor state in which each list entry is identified by its type string, which
    /// Equals uses to pair entries between two snapshots. The constructor creates all three lists
    /// empty, and state and mode take no part in the comparison.
    /// </summary>
    public class TruMonitorData
    {
        public List<ParameterData> parameters { get; set; }
        public List<WaveformData> waveforms { get; set; }
        public List<VisibilityData> visibilities { get; set; }
        public FunctionClasses.ASLControl.AslStateEnum state { get; set; }

        public FunctionClasses.ASLControl.AslRunMode mode { get; set; }

        public TruMonitorData()
        {
            parameters = new List<ParameterData>();
            waveforms = new List<WaveformData>();
            visibilities = new List<VisibilityData>();
        }

        /// <summary>
        /// Returns false when any of newData's three lists is empty. Otherwise each entry in
        /// newData is looked up here by type and compared on value, waveformId or visible. Entries
        /// here whose type newData lacks are ignored, so a.Equals(b) can differ from b.Equals(a),
        /// and with duplicate types only the first entry here is compared. Every type in newData
        /// must exist in this object's list, because the lookup result is dereferenced without a
        /// null check. Nullable fields compare equal only when both are null or both hold the same
        /// value.
        /// </summary>
        public bool Equals(TruMonitorData newData)
        {
            if (newData.parameters.Count == 0 ||
                newData.waveforms.Count == 0 ||
                newData.visibilities.Count == 0)
            {
                return false;
            }

            foreach(ParameterData param in newData.parameters)
            {
                if (parameters.FirstOrDefault(x => x.type == param.type).value != param.value)
                {
                    return false;
                }
            }

            foreach(WaveformData waveform in newData.waveforms)
            {
                if (waveforms.FirstOrDefault(x => x.type == waveform.type).waveformId != waveform.waveformId)
                {
                    return false;
                }
            }

            foreach(VisibilityData visibility in newData.visibilities)
            {
                if (visibilities.FirstOrDefault(x => x.type == visibility.type).visible != visibility.visible)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null operand is equal only to another null; otherwise this delegates to Equals.
        /// </summary>
        public static bool operator ==(TruMonitorData x, TruMonitorData y)
        {
            if (x is null || y is null) return ReferenceEquals(x, y);
            // Because this calls x.Equals(y), x == y follows the same empty-list and missing-type
            // rules, with y as the new data.
            return x.Equals(y);
        }

        public static bool operator !=(TruMonitorData x, TruMonitorData y)
        {
            return !(x == y);
        }
    }

    public class ParameterData
    {
        public string description { get; set; }
        public string type { get; set; }
        public Nullable<double> value { get; set; }

        public double changeTime { get; set; }
        public string units { get; set; }
        public Nullable<double> max { get; set; }
        public Nullable<double> min { get; set; }
        public Nullable<int> map { get; set; }

        public ParameterData() { }

        /// <summary>
        /// Sets only type, value and changeTime; description, units, max, min and map stay null.
        /// </summary>
        public ParameterData(string Type, double Value, double ChangeTime)
        {
            type = Type;
            value = Value;
            changeTime = ChangeTime;
        }
    }

    public class WaveformData
    {
        public string description { get; set; }
        public string type { get; set; }
        public Nullable<int> waveformId { get; set; }

        public WaveformData() { }

        /// <summary>
        /// Id defaults to null and Description to an empty string.
        /// </summary>
        public WaveformData(string Type, Nullable<int> Id = null, string Description = "")
        {
            type = Type;
            waveformId = Id;
            description = Description;
        }
    }

    public class VisibilityData
    {
        public string type { get; set; }
        public Nullable<bool> visible { get; set; }

        public VisibilityData() { }

        public VisibilityData(string Type, bool Visible)
        {
            type = Type;
            visible = Visible;
        }
    }

    public class WaveformDescriptions
    {
        public List<WaveformDescription> spo2 { get; set; }
        public List<WaveformDescription> ecg { get; set; }
        public List<WaveformDescription> bp { get; set; }
        public List<WaveformDescription> etco2 { get; set; }

        public WaveformDescriptions()
        {
            spo2 = new List<WaveformDescription>();
            ecg = new List<WaveformDescription>();
            bp = new List<WaveformDescription>();
            etco2 = new List<WaveformDescription>();
        }

        /// <summary>
        /// Sorts each option into a list by its Type. Only the exact lowercase strings spo2, ecg,
        /// bp and etco2 are kept, and options of any other type are dropped. Within each list,
        /// options keep their input order.
        /// </summary>
        public WaveformDescriptions(List<Models.TruMonitorWaveformOptions> options)
        {
            spo2 = new List<WaveformDescription>();
            ecg = new List<WaveformDescription>();
            bp = new List<WaveformDescription>();
            etco2 = new List<WaveformDescription>();

            foreach (Models.TruMonitorWaveformOptions opt in options)
            {
                switch (opt.Type)
                {
                    case "spo2":
                        spo2.Add(new WaveformDescription(opt));
                        break;
                    case "ecg":
                        ecg.Add(new WaveformDescription(opt));
                        break;
                    case "bp":
                        bp.Add(new WaveformDescription(opt));
                        break;
                    case "etco2":
                        etco2.Add(new WaveformDescription(opt));
                        break;
                }
            }

        }

    }

    public class WaveformDescription
    {
        public string description { get; set; }
        public HRRange range { get; set; }
        public string type { get; set; }
        public int waveformId { get; set; }
        public string imagePath { get; set; }

        /// <summary>
        /// Leaves imagePath and range null, unlike the constructor that takes options.
        /// </summary>
        public WaveformDescription(string Description, string Type, int WaveformId)
        {
            this.description = Description;
            this.type = Type;
            this.waveformId = WaveformId;
        }


        /// <summary>
        /// imagePath joins a fixed folder, the type and opt.ImagePath with slashes; e.g. type ecg
        /// and ImagePath sinus.png give images/TruMonitor/Waveforms/ecg/sinus.png. range is always
        /// created, but its limits are copied only when both are present, so a single missing limit
        /// leaves both at 0.
        /// </summary>
        public WaveformDescription(Models.TruMonitorWaveformOptions opt)
        {
            this.description = opt.Description;
            this.type = opt.Type;
            this.waveformId = opt.WaveformId;
            this.imagePath = "images/TruMonitor/Waveforms/" + this.type + "/" + opt.ImagePath;
            this.range = new HRRange();
            if (opt.LowerLimit.HasValue && opt.UpperLimit.HasValue)
            {
                this.range.lowerLimit = opt.LowerLimit.Value;
                this.range.upperLimit = opt.UpperLimit.Value;
            }
        }

        public WaveformDescription() { }
    }

    public class HRRange
    {
        public double lowerLimit { get; set; }
        public double upperLimit { get; set; }
    }

    public class Investigations
    {
        public List<TruMonImageNoDesc> images { get; set; }
        public Labs labs { get; set; }
        public List<LabDisplayOptions> labVisibilities { get; set; }
        public InvestigationDisplayOptions displayOptions { get; set; }

        /// <summary>
        /// Creates every member, so none of them is null on a new instance.
        /// </summary>
        public Investigations()
        {
            images = new List<TruMonImageNoDesc>();
            labs = new Labs();
            labVisibilities = new List<LabDisplayOptions>();
            displayOptions = new InvestigationDisplayOptions();
        }
    }

    public class Labs
    {
        public List<LabSetting> biochemistry { get; set; }
        public List<LabSetting> haem { get; set; }
        public List<LabSetting> bloodGas { get; set; }
        public List<LabSetting> additional { get; set; }
        public List<LabSetting> viral { get; set; }

        public Labs()
        {
            biochemistry = new List<LabSetting>();
            haem = new List<LabSetting>();
            bloodGas = new List<LabSetting>();
            additional = new List<LabSetting>();
            viral = new List<LabSetting>();
        }
    }

    public class VitalsNotes
    {
        public string title { get; set; }
        public string body { get; set; }
        /// <summary>
        /// Stores the note as the body, with an empty title.
        /// </summary>
        public VitalsNotes(string note)
        {
            title = "";
            body = note;
        }
    }

    public class LabSetting
    {
        public string key { get; set; }
        public double value { get; set; }
        public string unit { get; set; }
        public bool isHidden { get; set; }

        public LabSetting(){ }
        public LabSetting(string keyIn, double val, string unitIn, bool hidden)
        {
            key = keyIn;
            value = val;
            unit = unitIn;
            isHidden = hidden;
        }
    }

    public class LabDisplayOptions
    {
        public bool visible { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Defaults to hidden, with an empty type.
        /// </summary>
        public LabDisplayOptions()
        {
            visible = false;
            type = "";
        }
        public LabDisplayOptions(string typeIn, bool visibility)
        {
            type = typeIn;
            visible = visibility;
        }
    }

    public class InvestigationDisplayOptions
    {
        public bool audioAlert { get; set; }
        public string displayTab { get; set; }

        /// <summary>
        /// Defaults to no audio alert and a displayTab of "none".
        /// </summary>
        public InvestigationDisplayOptions()
        {
            audioAlert = false;
            displayTab = "none";
        }
    }

    public class InvestigationOptions
    {
        public ImageDescriptions Images { get; set; }
        public LabDescriptions Labs { get; set; }

        public InvestigationOptions()
        {
            Images = new ImageDescriptions();
            Labs = new LabDescriptions();
        }
    }

    public class ImageDescriptions
    {
        public List<TruMonImage> ct { get; set; }
        public List<TruMonImage> ecg12Lead { get; set; }
        public List<TruMonImage> xray { get; set; }
        public List<TruMonImage> ultrasound { get; set; }

        public ImageDescriptions()
        {
            ct = new List<TruMonImage>();
            ecg12Lead = new List<TruMonImage>();
            xray = new List<TruMonImage>();
            ultrasound = new List<TruMonImage>();
        }
    }

    public class LabDescriptions
    {
        public List<LabOptions> bloodGas { get; set; }
        public List<LabOptions> biochemistry { get; set; }
        public List<LabOptions> haem { get; set; }

        public LabDescriptions()
        {
            bloodGas = new List<LabOptions>();
            biochemistry = new List<LabOptions>();
            haem = new List<LabOptions>();
            
        }
    }

    public class LabOptions
    {
        public double max { get; set; }
        public double veryHigh { get; set; }
        public double high { get; set; }
        public double normal { get; set; }
        public double low { get; set; }
        public double veryLow { get; set; }
        public string key { get; set; }
        public string name { get; set; }
        public bool binaryResult { get; set; }
        public bool supportsInterpretation { get; set; }

        public LabOptions() { }
    }

    public class TruMonImage
    {
        public string description { get; set; }
        public Nullable<int> imageId { get; set; }
        public Nullable<int> truMonImageId { get; set; }
        public string type { get; set; }

        public Nullable<bool> isCustom { get; set; }

        public string imageFileName { get; set; }

        public TruMonImage() { }

    }

    public class TruMonImageNoDesc
    {
        public string type { get; set; }
        public Nullable<int> imageId { get; set; }
        public string temporaryImageFileName { get; set; }
        public TruMonImageNoDesc() { }
    }

    public class InstructorControl
    {
        public bool instructorControl { get; set; }

        public InstructorControl(bool setting)
        {
            instructorControl = setting;
        }
    }


}

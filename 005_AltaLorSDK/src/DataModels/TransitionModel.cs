/*
 * Tracks one timed change of a setting toward EndValue, with elapsed time measured from
 * TransitionStarted minus accumulated PauseTime. Module picks the target: "(lung_model)" and
 * "(spont_breath)" route CurrentValue reads and writes through the attached parameter's Value, so
 * each write reaches the simulator at once. Each write to CurrentValue also checks whether
 * EndValue has been reached in the direction of Slope and, if so, raises TransitionComplete.
 */
using System;

namespace AltaLor.SDK.DataModels
{
    public class TransitionModel
    {
        //Define Event for Transition Service
        public event EventHandler TransitionComplete;

        public string Module { get; set; }
        public string Name { get; set; }
        public LungModelData.LungModelParam LungModelParam { get; set; }
        public SpontBreathData.SpontBreathParam SpontBreathParam { get; set; }
        public ParameterData VitalSign { get; set; }

        public double Slope { get; set; }
        public double TotalTransitionTime { get; set; }        
        public double TransitionTimeLeft
        {
            get
            {
                // Example: a 10 s transition started 4 s ago that spent 1 s paused has 10 − 4 + 1
                // = 7 s left; TimeInTransition gives 4 − 1 = 3 s, so the two add up to
                // TotalTransitionTime when read at the same moment.
                return TotalTransitionTime - (DateTime.Now - TransitionStarted).TotalSeconds + PauseTime;
            }
            set
            {
            }
        }
        public double EndValue { get; set; }
        public double BeginValue { get; set; }

        public double CurrentValue
        {
            get
            {
                switch (this.Module)
                {
                    case "(lung_model)":
                        return Convert.ToDouble(LungModelParam.Value);
                    case "(spont_breath)":
                        return Convert.ToDouble(SpontBreathParam.Value);
                    // "vitalSign" and any other module read as 0 and ignore writes, although the
                    // completion check below still runs on a write.
                    case "vitalSign":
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
                        LungModelParam.Value = value.ToString();
                        break;
                    case "(spont_breath)":
                        SpontBreathParam.Value = value.ToString();
                        break;
                    case "vitalSign":
                        break;
                    default:
                        break;
                }

                // The sign of Slope picks the direction: rising transitions finish once the value
                // reaches or passes EndValue, falling ones once it reaches or drops below it. With
                // Slope 0 one of the two tests always holds, so any write completes. Example:
                // Slope 0.5, EndValue 20, writing 20.2 completes.
                if ((value >= EndValue && Slope >= 0) || (value <= EndValue && Slope <= 0))
                {
                    TransitionComplete(this, EventArgs.Empty);
                }
            }
        }

        public DateTime TransitionStarted { get; set; }

        public double TimeInTransition
        {
            get{
                return (DateTime.Now - TransitionStarted).TotalSeconds - PauseTime;
            }
            set
            {

            }
        }

        //If a transition is paused, this value accumulates the amount of time it spent paused
        public double PauseTime { get; set; }
        public TransitionModel() { }
        public TransitionModel(string module, string name, double totalTransitionTime, double endValue)
        {
            Module = module;
            Name = name;
            TotalTransitionTime = totalTransitionTime;
            TransitionTimeLeft = TotalTransitionTime;
            TransitionStarted = DateTime.Now;
            EndValue = endValue;
            PauseTime = 0;
        }
        public TransitionModel(string module, string name, int type, double totalTransitionTime, double endValue)
        {
            Module = module;
            Name = name;
            TotalTransitionTime = totalTransitionTime;
            TransitionTimeLeft = TotalTransitionTime;
            TransitionStarted = DateTime.Now;
            EndValue = endValue;
            PauseTime = 0;
        }

        //Forces the transition to end immediately.
        public void StopTransition()
        {
            // Handlers receive a null sender here, while completion from CurrentValue passes this
            // instance, so handlers that need the transition cannot rely on sender.
            TransitionComplete(null, EventArgs.Empty);
        }
    }
}

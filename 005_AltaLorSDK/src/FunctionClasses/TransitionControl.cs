/*
 * Moves lung-model and spontaneous-breathing parameters toward new target values over a set time,
 * one TransitionModel per numeric parameter that differs. AddLungModelTransitions and
 * AddSpontBreathTransitions compare the current parameters with incoming ones, set boolean
 * differences at once, and queue a transition with a precomputed slope for each differing number.
 * A one-second timer, started by StartTransition or by a scenario-mode sim start, recomputes each
 * transition's CurrentValue from its slope. Static ASLControl pause and resume events stop the
 * timer and add the paused time to every transition. When a transition signals completion it is
 * removed, and TransitionOver fires once the list is empty.
 */
using Microsoft.Extensions.Logging;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Models;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.FunctionClasses
{
    public class TransitionControl
    {
        private readonly LungModelControl _lungModelControl;
        private readonly SpontBreathControl _spontBreathcontrol;
        private readonly ASLControl _aslControl;
        private readonly ILogger _logger;

        public List<TransitionModel> Transitions { get; set; }
        /// <summary>
        /// Runs CheckForUpdates every 1000 ms while enabled; it is created dormant and only Change
        /// calls turn it on or off.
        /// </summary>
        private System.Threading.Timer _transitionTimer;
        private bool _simPaused;
        /// <summary>
        /// Guards Transitions across the timer callback, the Add methods, ClearTransitions and
        /// TransitionComplete; a count of one makes it a plain mutual-exclusion lock that can be
        /// awaited.
        /// </summary>
        private readonly SemaphoreSlim _transitionCollectionLock = new(1, 1);


        public TransitionControl(LungModelControl lungModelControl, SpontBreathControl spontBreathControl, ASLControl aslControl)
        {
            _lungModelControl = lungModelControl;
            _spontBreathcontrol = spontBreathControl;
            _aslControl = aslControl;

            // A due time of Timeout.Infinite keeps the callback from firing until StartTransition,
            // a sim start or a resume calls Change with a due time of 0.
            _transitionTimer = new System.Threading.Timer(CheckForUpdates, null, Timeout.Infinite, 1000);

            Transitions = new List<TransitionModel>();

            ASLControl.SimPaused += ASLControl_SimPaused;
            ASLControl.SimResumed += ASLControl_SimResumed;
            ASLControl.SimStarted += ASLControl_SimStarted;
        }

        /// <summary>
        /// In scenario mode, starts the timer at once and stamps every queued transition with the
        /// same start moment. In other modes it does nothing.
        /// </summary>
        private async void ASLControl_SimStarted(object sender, EventArgs e)
        {
            if(ASLControl.Mode == ASLControl.AslRunMode.Scenario)
            {
                _transitionTimer.Change(0, 1000);
                
                foreach(var transition in Transitions)
                {
                    transition.TransitionStarted = DateTime.Now;

                }
            }
        }

        /// <summary>
        /// Wall-clock moments of the last pause and resume, shared by both handlers so that resume
        /// can measure the paused span.
        /// </summary>
        private DateTime _timeSimPaused, _timeSimResumed;

        private void ASLControl_SimResumed(object sender, EventArgs e)
        {
            if(ASLControl.Mode == ASLControl.AslRunMode.Scenario)
            {
                _timeSimResumed = DateTime.Now;
                foreach(var trans in Transitions)
                {
                    // Each transition's PauseTime grows by the paused span in seconds: pausing at
                    // 10:00:00 and resuming at 10:00:30 adds 30 to every transition.
                    trans.PauseTime += (_timeSimResumed - _timeSimPaused).TotalSeconds;
                }
                _transitionTimer.Change(0, 1000);
            }
        }

        private void ASLControl_SimPaused(object sender, EventArgs e)
        {
            if(ASLControl.Mode == ASLControl.AslRunMode.Scenario)
            {
                _timeSimPaused = DateTime.Now;
                // A due time of -1 stops the timer, so no values move while the sim is paused.
                _transitionTimer.Change(-1, 1000);
            }
        }

        /// <summary>
        /// Timer callback. It takes the lock before it walks the list, so it cannot run while an
        /// Add method or ClearTransitions is changing it; an empty list skips the lock entirely.
        /// </summary>
        private async void CheckForUpdates(object state)
        {
            if(Transitions.Count > 0)
            {
                await _transitionCollectionLock.WaitAsync();
                foreach(var transition in Transitions)
                {
                    SetCurrentValue(transition);
                }
                _transitionCollectionLock.Release();
            }
        }
        public async Task ClearTransitions()
        {
            await _transitionCollectionLock.WaitAsync();
            Transitions.Clear();
            _transitionCollectionLock.Release();
        }

        /// <summary>
        /// Walks every parameter of the current lung model, finds the entry in rawLungModel whose
        /// VariableName equals the parameter's VR3name, and queues a transition when the values
        /// differ. The lock is held for the whole walk and released after it.
        /// </summary>
        public async Task AddLungModelTransitions(List<LungModelParameters> rawLungModel, int transitionTime)
        {
            await _transitionCollectionLock.WaitAsync();
            foreach (var param in _lungModelControl.CurrentLungModel.LungModel)
            {
                try
                {
                    // These two parameters are never transitioned or changed here.
                    if (param.Name != "Inductance" && param.Name != "Functional Residual Capacity")
                    {
                        if (param.Unit == "(cmH2O/L/s)")
                        {
                            var currVal = Convert.ToDouble(param.Value);
                            // If no incoming entry matches, SingleOrDefault returns null and
                            // reading Value throws; the catch below logs it and the loop moves on
                            // to the next parameter. Two matching entries also throw and are
                            // handled the same way.
                            var newVal = Convert.ToDouble(rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);

                            // Exact double comparison, so any difference, however small, queues a
                            // transition.
                            if (currVal != newVal)
                            {
                                Console.WriteLine(param.VR3name + " IS DIFFERENT!");


                                var newTransition = new TransitionModel
                                {
                                    Module = "(lung_model)",
                                    Name = param.Name,
                                    TotalTransitionTime = transitionTime,
                                    TransitionTimeLeft = transitionTime,
                                    LungModelParam = param,
                                    PauseTime = 0,
                                    BeginValue = currVal,
                                    EndValue = newVal
                                };

                                // The model's completion event is wired to TransitionComplete
                                // before the transition is added, so a transition cannot finish
                                // without leaving the list. The slope is also set first, because
                                // the timer may read it as soon as the lock is released.
                                newTransition.TransitionComplete += TransitionComplete;
                                GetTrendSlope(newTransition);
                                Transitions.Add(newTransition);

                            }

                        }
                        else if (param.Unit == "(mL/cmH2O)")
                        {
                            var currVal = Convert.ToDouble(param.Value);
                            var newVal = 0.0;

                            if(param.Name == "Compliance")
                            {
                                // The incoming value is converted before it is compared: an
                                // incoming 40 gives 2000 / 40 = 50.
                                var inverseCompliance = Convert.ToDouble(rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);
                                
                                newVal = 2000/inverseCompliance;
                                if(newVal != 0.25)
                                {
                                    // Snaps a result that lies just below a whole number up to it:
                                    // 49.9995 rounds to 50, since 50 - 49.9995 = 0.0005 is between
                                    // 0 and 0.001. A value just above a whole number, such as
                                    // 50.0005, is left as is.
                                    if(Math.Round((double) newVal) - newVal < 0.001 && Math.Round((double)newVal) - newVal > 0)
                                    {
                                        newVal = Math.Round(newVal);
                                    }
                                }
                            }else
                            {
                                var inverseCompliance = Convert.ToDouble(rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);
                                
                                // Same conversion with 1000 in place of 2000: an incoming 40 gives
                                // 25.
                                newVal = 1000/inverseCompliance;
                                if(newVal != 0.25)
                                {
                                    if(Math.Round((double)newVal) - newVal < 0.001 && Math.Round((double)newVal) - newVal > 0)
                                    {
                                        newVal = Math.Round(newVal);
                                    }
                                }

                            }

                            if (currVal != newVal)
                            {
                                Console.WriteLine(param.VR3name + " IS DIFFERENT!");


                                var newTransition = new TransitionModel
                                {
                                    Module = "(lung_model)",
                                    Name = param.Name,
                                    TotalTransitionTime = transitionTime,
                                    TransitionTimeLeft = transitionTime,
                                    LungModelParam = param,
                                    PauseTime = 0,
                                    BeginValue = currVal,
                                    EndValue = newVal
                                };

                                newTransition.TransitionComplete += TransitionComplete;
                                GetTrendSlope(newTransition);
                                Transitions.Add(newTransition);
                            }

                        }
                        else
                        {
                            bool currVal;
                            // A stored value of "true" or "false", in any case, is parsed
                            // directly. Any other value is read as an integer, where zero means
                            // false and any other number means true, so "0" gives false and "1"
                            // gives true.
                            if (param.Value.ToLower() == "true" || param.Value.ToLower() == "false")
                            {

                                currVal = Convert.ToBoolean(param.Value);

                            }
                            else
                            {

                                currVal = Convert.ToBoolean(Convert.ToInt32(param.Value));
                            }
                            bool newVal;


                            if (rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value.ToLower() == "true"
                                            || rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value.ToLower() == "false")
                            {

                                newVal = Convert.ToBoolean(rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);
                            }
                            else
                            {
                                newVal = Convert.ToBoolean(Convert.ToInt32(rawLungModel.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value));
                            }

                            if (currVal != newVal)
                            {
                                Console.WriteLine(param.VR3name + " IS DIFFERENT! BOOLEAN SO SET IMMEDIATELY");
                                // Boolean differences never get a transition; the parameter's
                                // Value is overwritten at once with "True" or "False".
                                param.Value = newVal.ToString();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop goes on, so one bad parameter does not
                    // stop the others, and the lock is still released after the loop.
                    Console.WriteLine("Error adding " + param.Name + " with value " + param.Value + " " + e.ToString());
                }

            }
            _transitionCollectionLock.Release();
        }



        /// <summary>
        /// Works like AddLungModelTransitions over the current spontaneous-breath parameters.
        /// Values in seconds are first derived from the incoming breathing rate.
        /// </summary>
        public async Task AddSpontBreathTransitions(List<LungModelParameters> spontBreath, int transitionTime)
        {
            await _transitionCollectionLock.WaitAsync();
            foreach (var param in _spontBreathcontrol.CurrentSpontBreath.SpontBreath)
            {
                try
                {


                    if (param.Unit == "(s)")
                    {
                        var currVal = Convert.ToDouble(param.Value);
                        var rate = Convert.ToDouble(spontBreath.SingleOrDefault(paramIn => paramIn.VariableName == "breathing_rate").Value);

                        // Converts a percentage of one breath period into seconds: with a
                        // breathing_rate of 12 and an incoming value of 40, 60 / 12 * 40 / 100
                        // gives 2.0.
                        var newVal = 60.0 / rate * (Convert.ToDouble(spontBreath.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value) / 100.0);

                        // Rounding to one decimal place happens before the comparison, so a
                        // difference below 0.05 s does not queue a transition.
                        newVal = Math.Round(newVal, 1);

                        if (currVal != newVal)
                        {
                            Console.WriteLine(param.VR3name + " IS DIFFERENT!");

                            var newTransition = new TransitionModel
                            {
                                Module = "(spont_breath)",
                                Name = param.Name,
                                TotalTransitionTime = transitionTime,
                                TransitionTimeLeft = transitionTime,
                                SpontBreathParam = param,
                                PauseTime = 0,
                                BeginValue = currVal,
                                EndValue = newVal
                            };

                            newTransition.TransitionComplete += TransitionComplete;
                            GetTrendSlope(newTransition);
                            Transitions.Add(newTransition);
                        }
                    }
                    else if (param.Unit == "(bool)")
                    {
                        // Unlike the lung-model path, these values must be "true" or "false" text;
                        // anything else throws and is logged by the catch below.
                        var currVal = Convert.ToBoolean(param.Value);
                        var newVal = Convert.ToBoolean(spontBreath.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);

                        if (currVal != newVal)
                        {
                            Console.WriteLine(param.VR3name + " IS DIFFERENT! BOOLEAN SO SET IMMEDIATELY");
                            param.Value = newVal.ToString();
                        }
                    }
                    else
                    {
                        // Any other unit is taken as a plain number and moves linearly from the
                        // current value to the incoming one.
                        var currVal = Convert.ToDouble(param.Value);
                        var newVal = Convert.ToDouble(spontBreath.SingleOrDefault(paramIn => paramIn.VariableName == param.VR3name).Value);

                        if (currVal != newVal)
                        {
                            Console.WriteLine(param.VR3name + " IS DIFFERENT!");

                            var newTransition = new TransitionModel
                            {
                                Module = "(spont_breath)",
                                Name = param.Name,
                                TotalTransitionTime = transitionTime,
                                TransitionTimeLeft = transitionTime,
                                SpontBreathParam = param,
                                PauseTime = 0,
                                BeginValue = currVal,
                                EndValue = newVal
                            };

                            newTransition.TransitionComplete += TransitionComplete;
                            GetTrendSlope(newTransition);
                            Transitions.Add(newTransition);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error! " + param.Value + " " + e.ToString());
                }


            }
            _transitionCollectionLock.Release();
        }

        /// <summary>
        /// Static, so it is shared by all instances. It fires with a null sender when the last
        /// transition has been removed.
        /// </summary>
        public static event EventHandler TransitionOver;
        /// <summary>
        /// Drops the finished transition and raises TransitionOver once the list is empty. The
        /// event is raised only when it has a subscriber.
        /// </summary>
        private async void TransitionComplete(object sender, EventArgs e)
        {

            await _transitionCollectionLock.WaitAsync();
            try
            {
                Transitions.Remove(sender as TransitionModel);
                if(Transitions.Count == 0)
                {
                    TransitionOver?.Invoke(null, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error completing transition " + ex.ToString());
            }
            finally
            {
                _transitionCollectionLock.Release();
            }
        }

        /// <summary>
        /// Gives every queued transition the same start time and starts the timer in any run mode.
        /// Callers should add transitions before calling it, because transitions added afterwards
        /// keep whatever start time they were given.
        /// </summary>
        public async Task StartTransition()
        {
            var now = DateTime.Now;
            foreach (var transition in Transitions)
            {
                transition.TransitionStarted = now;
            }
            _transitionTimer.Change(0, 1000);
        }

        /// <summary>
        /// Only pauses the timer. Queued transitions stay in the list and resume from their stored
        /// state when the timer is started again.
        /// </summary>
        public async Task StopTimer()
        {
            _transitionTimer.Change(-1, 1000);
        }

        private async void RemoveTransitionFromList(object sender, EventArgs e)
        {

            await _transitionCollectionLock.WaitAsync();
            var transition = sender as TransitionModel;

            if (transition.Module == "(lung_model)")
            {
                transition.LungModelParam.Trending = false;
                Console.WriteLine("Removing " + transition.LungModelParam.Name + " transition");

            }
            else if (transition.Module == "(spont_breath)")
            {
                transition.SpontBreathParam.Trending = false;
                Console.WriteLine("Removing " + transition.SpontBreathParam.Name + " transition");

            }


            Transitions.Remove(sender as TransitionModel);
            _transitionCollectionLock.Release();
        }

        /// <summary>
        /// Linear interpolation, clamped at EndValue in the direction of the slope. The result is
        /// only stored in CurrentValue; this method writes nothing to the parameter itself.
        /// </summary>
        private void SetCurrentValue(TransitionModel transition)
        {
            double newVal = 0;


            // With BeginValue 20, EndValue 30 and a slope of 1, a TimeInTransition of 4 gives 24.
            // At 12 the result is 32, which is clamped to 30.
            newVal = transition.Slope * transition.TimeInTransition + transition.BeginValue;

            //end condition
            if ((newVal >= transition.EndValue && transition.Slope > 0) || (newVal <= transition.EndValue && transition.Slope < 0))
            {
                newVal = transition.EndValue;
            }

            transition.CurrentValue = newVal;
        }

        private void GetTrendParam(TransitionModel transition)
        {
            if (transition.Module == "(lung_model)")
            {
                transition.LungModelParam = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == transition.Name);

                transition.BeginValue = Convert.ToDouble(transition.LungModelParam.Value);
               
                transition.LungModelParam.Trending = true;

            }
            else if (transition.Module == "(spont_breath)")
            {
                transition.SpontBreathParam = _spontBreathcontrol.CurrentSpontBreath.SpontBreath.FirstOrDefault(param => param.Name == transition.Name);
                transition.BeginValue = Convert.ToDouble(transition.SpontBreathParam.Value);

                transition.SpontBreathParam.Trending = true;
            }

            else if (transition.Module == "vitalSign")
            {
                return;
            }
        }

        private void GetTrendSlope(TransitionModel transition)
        {
            // Rise per unit of TotalTransitionTime: 20 to 30 over 10 gives 1.0, and 30 to 20 gives
            // -1.0. A transitionTime of 0 gives an infinite slope.
            transition.Slope = (transition.EndValue - transition.BeginValue) / transition.TotalTransitionTime;

        }


    }
}

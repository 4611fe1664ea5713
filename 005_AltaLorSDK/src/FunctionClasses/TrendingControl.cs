/*
 * Runs open-ended parameter trends: each trend moves one lung-model or spontaneous-breath
 * parameter toward an end value, either linearly or by a constant ratio. Trends are recomputed
 * once per breath through Helper.NewBreath. Each pass wraps all parameter writes in
 * Vr3Helper.BeginSet and EndSet, rebuilds the breath profile if any spontaneous-breath trend took
 * part, and then publishes the whole list as a "SendTrends" hub call. AddTrend creates a trend or
 * retargets an existing one, clamped to the parameter's Max, and a trend's completion event
 * removes it and clears the parameter's Trending flag. Every change to the list goes through
 * TrendCollectionLock.
 */
using Microsoft.Extensions.Logging;
using AltaLor.SDK.DataModels;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Scenario;
using Newtonsoft.Json;

namespace AltaLor.SDK.FunctionClasses
{
    public class TrendingControl
    {
        private readonly LungModelControl _lungModelControl;
        private readonly SpontBreathControl _spontBreathcontrol;
        private readonly ILogger _logger;

        public List<TrendModel> Trends { get; set; }
        /// <summary>
        /// Public so that code outside this class can also hold it; every method here that changes
        /// Trends takes it first.
        /// </summary>
        public SemaphoreSlim TrendCollectionLock { get; } = new(1, 1);

        public TrendingControl(LungModelControl lungModelControl, SpontBreathControl spontBreathControl)
        {
            _lungModelControl = lungModelControl;
            _spontBreathcontrol = spontBreathControl;

            Trends = new List<TrendModel>();

            ASLControl.SimPaused += ASLControl_SimPaused;
            ASLControl.SimResumed += ASLControl_SimResumed;
            ASLControl.SimStarted += ASLControl_SimStarted;
            // Trend values are recomputed once per breath.
            Helper.NewBreath += UpdateTrends;
        }


        public static event ScenarioHandler.DataReceivedEvent OnDataReceived;

        private void UpdateTrends(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        /// <summary>
        /// Resets every trend's start to now and publishes the list. Unlike the transition timer,
        /// it does this in any run mode.
        /// </summary>
        private async void ASLControl_SimStarted(object sender, EventArgs e)
        {
            foreach (var trend in Trends)
            {
                trend.TrendStarted = DateTime.Now;
            }
            
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                
                Data = Trends,
                CallType = "HubCall",
                MethodName = "SendTrends"
            });

        }

        DateTime _timeSimPaused, _timeSimResumed;

        private void ASLControl_SimResumed(object sender, EventArgs e)
        {
            _timeSimResumed = DateTime.Now;

            foreach (var trend in Trends)
            {
                // Adds the paused span in seconds to each trend, for example 30 after a 30-second
                // pause.
                trend.PauseTime += (_timeSimResumed - _timeSimPaused).TotalSeconds;
            }

        }

        /// <summary>
        /// Only records the time. Per-breath updates are not stopped here.
        /// </summary>
        private void ASLControl_SimPaused(object sender, EventArgs e)
        {
            _timeSimPaused = DateTime.Now;
        }

        /// <summary>
        /// Holds the lock across every awaited SetCurrentValue, so AddTrend and removals wait until
        /// the whole pass has been published.
        /// </summary>
        private async void CheckForUpdates()
        {
            bool updateCurrentIn = false;
            if (Trends.Count > 0)
            {
                await TrendCollectionLock.WaitAsync();

                Console.WriteLine("UPDATE TRENDS");
                // All parameter writes of one pass fall between BeginSet and EndSet, with the
                // breath-profile rebuild just before EndSet.
                Vr3Helper.BeginSet();
                foreach(var trend in Trends)
                {
                    if(trend.Module == "(spont_breath)")
                    {
                        updateCurrentIn = true;
                    }
                    await SetCurrentValue(trend);
                }

                // The flag makes the breath profile rebuild once per pass, however many
                // spontaneous-breath trends ran.
                if(updateCurrentIn)
                {
                    BreathEffortHandler.UpdateBreathProfile();
                }

                Vr3Helper.EndSet();
                Console.WriteLine("END UPDATE TRENDS");

                OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
                {
                    Data = Trends,
                    CallType = "HubCall",
                    MethodName = "SendTrends"
                });

                TrendCollectionLock.Release();
            }
        }

        /// <summary>
        /// Keeps at most one trend per Module and Name pair, which is what lets SingleOrDefault
        /// find it without throwing.
        /// </summary>
        public async Task AddTrend(string Module, string Name, double Time, double EndValue, int Type)
        {
            await TrendCollectionLock.WaitAsync();
            try
            {
            //If trend is already present in the list, just update it
            var trendingParam = Trends.SingleOrDefault(trend => trend.Module == Module && trend.Name == Name);
            // Retargeting restarts the trend's clock and clears PauseTime but keeps the original
            // BeginValue, so the new slope runs from that old start to the new end value.
            if (trendingParam != null)
            {
                trendingParam.TotalTrendTime = Time;
                trendingParam.TrendTimeLeft = Time;
                trendingParam.TrendStarted = DateTime.Now;
                trendingParam.EndValue = EndValue;
                trendingParam.PauseTime = 0;

                CheckEndValue(trendingParam);
                if (trendingParam.Module == "(lung_model)")
                {
                    trendingParam.LungModelParam.TrendEndValue = trendingParam.EndValue.ToString();
                    trendingParam.LungModelParam.TrendEndTime = trendingParam.TotalTrendTime.ToString();
                }
                else if (trendingParam.Module == "(spont_breath)")
                {
                    trendingParam.SpontBreathParam.TrendEndValue = trendingParam.EndValue.ToString();
                    trendingParam.SpontBreathParam.TrendEndTime = trendingParam.TotalTrendTime.ToString();
                }

                // Recomputed after CheckEndValue, so the slope aims at the clamped end value.
                GetTrendSlope(trendingParam);
            }
            else
            {
                var newTrend = new TrendModel(Module, Name, Type, Time, EndValue);

                // Order matters: GetTrendParam looks up the parameter and reads BeginValue,
                // CheckEndValue needs that parameter's Max, and GetTrendSlope needs both the begin
                // value and the clamped end value.
                GetTrendParam(newTrend, EndValue);

                CheckEndValue(newTrend);

                GetTrendSlope(newTrend);

                Trends.Add(newTrend);

                newTrend.TrendComplete += RemoveTrendFromList;
                
                
            }

            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = Trends,
                CallType = "HubCall",
                MethodName = "SendTrends"
            });

            }
            finally
            {
                TrendCollectionLock.Release();
            }

        }

        private async Task UpdateTrend(double Time, double EndValue, int Type)
        {
            return;
        }

        /// <summary>
        /// Clears every parameter's Trending flag before emptying the list, then publishes the
        /// empty list so listeners drop all trends.
        /// </summary>
        public async Task RemoveAllTrends()
        {
            await TrendCollectionLock.WaitAsync();
            for(var i = 0; i < Trends.Count; i++)
            {
                if(Trends[i].Module == "(lung_model)")
                {
                    Trends[i].LungModelParam.Trending = false;
                }else if(Trends[i].Module == "(spont_breath)")
                {
                    Trends[i].SpontBreathParam.Trending = false;
                }
            }
            Trends.Clear();
            
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = Trends,
                CallType = "HubCall",
                MethodName = "SendTrends"
            });
            TrendCollectionLock.Release();
        }

        /// <summary>
        /// Handler for a trend's own completion event. It raises the parameter's completion event,
        /// clears its Trending flag, removes the trend and republishes the list, all under the
        /// lock.
        /// </summary>
        private async void RemoveTrendFromList(object sender, EventArgs e)
        {
            await TrendCollectionLock.WaitAsync();
            var trend = sender as TrendModel;

            if (trend.Module == "(lung_model)")
            {
                trend.LungModelParam.RaiseLMTrendComplete();
                trend.LungModelParam.Trending = false;
                Console.WriteLine("Removing " + trend.LungModelParam.Name + " trend");

            }
            else if (trend.Module == "(spont_breath)")
            {
                trend.SpontBreathParam.RaiseSBTrendComplete();
                trend.SpontBreathParam.Trending = false;
                Console.WriteLine("Removing " + trend.SpontBreathParam.Name + " trend");
            
            }


            Trends.Remove(sender as TrendModel);
            OnDataReceived?.Invoke(new SDKDataReceivedEventArgs
            {
                Data = Trends,
                CallType = "HubCall",
                MethodName = "SendTrends"
            });
            TrendCollectionLock.Release();
        }

        private async Task SetCurrentValue(TrendModel trend)
        {
            double newVal = 0;

            if (trend.Type == TrendType.LINEAR)
            {
                // With BeginValue 20, EndValue 30 and a slope of 1, a TimeInTrend of 4 gives 24.
                newVal = trend.SlopeOrRatio * trend.TimeInTrend + trend.BeginValue;
            }

            else if (trend.Type == TrendType.EXPONENTIAL)
            {
                // With BeginValue 10 and a ratio of 2, a TimeInTrend of 1 gives 20 and 2 gives 40.
                newVal = trend.BeginValue * Math.Pow(trend.SlopeOrRatio, trend.TimeInTrend);
            }

            // The direction of travel is taken from the begin and end values, so rising and falling
            // trends of either type are clamped at the end value.
            if ((newVal >= trend.EndValue && trend.EndValue >= trend.BeginValue) || (newVal <= trend.EndValue && trend.EndValue < trend.BeginValue))
            {
                newVal = trend.EndValue;
            }

            trend.CurrentValue = newVal;
            // The new value goes to the device as well, as a single parameter change does.
            if (trend.Module == "(lung_model)")
                _lungModelControl.UpdateLungModel(trend.Name, trend.LungModelParam.Value);
            else if (trend.Module == "(spont_breath)")
                _spontBreathcontrol.UpdateLungModel(trend.Name, trend.SpontBreathParam.Value);
        }

        private void GetTrendParam(TrendModel trend, double endValue)
        {
            if (trend.Module == "(lung_model)")
            {
                trend.LungModelParam = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == trend.Name);

                trend.BeginValue = Convert.ToDouble(trend.LungModelParam.Value);

                trend.LungModelParam.Trending = true;
                trend.LungModelParam.TrendEndValue = endValue.ToString();
                trend.LungModelParam.TrendEndTime = trend.TotalTrendTime.ToString();
                
            }
            else if (trend.Module == "(spont_breath)")
            {
                trend.SpontBreathParam = _spontBreathcontrol.CurrentSpontBreath.SpontBreath.FirstOrDefault(param => param.Name == trend.Name);
                trend.BeginValue = Convert.ToDouble(trend.SpontBreathParam.Value);

                trend.SpontBreathParam.Trending = true;
                trend.SpontBreathParam.TrendEndValue = endValue.ToString();
                trend.SpontBreathParam.TrendEndTime = trend.TotalTrendTime.ToString();
            }

            else if (trend.Module == "vitalSign")
            {
                return;
            }
        }
        
        /// <summary>
        /// Only an upper bound is applied, read from the parameter's Max text: with a Max of 60, an
        /// end value of 80 becomes 60. Trends of any other module are left unchanged.
        /// </summary>
        private void CheckEndValue(TrendModel trend)
        {
            double maxVal = 0;

            if(trend.Module == "(lung_model)")
            {
                maxVal = Convert.ToDouble(trend.LungModelParam.Max);
            
                if(maxVal < trend.EndValue)
                {
                    trend.EndValue = maxVal;
                }
            }
            
            if (trend.Module == "(spont_breath)")
            {
                maxVal = Convert.ToDouble(trend.SpontBreathParam.Max);

                if(maxVal < trend.EndValue)
                {
                    trend.EndValue = maxVal;
                }
            }

        }
        
        private void GetTrendSlope(TrendModel trend)
        {
            if (trend.Type == TrendType.LINEAR)
            {
                trend.SlopeOrRatio = (trend.EndValue - trend.BeginValue) / trend.TotalTrendTime;
            }

            else if (trend.Type == TrendType.EXPONENTIAL)
            {
                // Constant growth factor per time unit: from 10 to 40 over 2 gives (40 / 10)^(1/2)
                // = 2. A BeginValue of zero gives a ratio that is not finite.
                trend.SlopeOrRatio = Math.Pow((trend.EndValue / trend.BeginValue), 1.0 / trend.TotalTrendTime);
            }

        }
    }
}

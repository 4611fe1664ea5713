/*
 * Keeps a set of lung model and spontaneous breath parameters varying at random, drawing one new
 * value per breath for each parameter in two shared lists. SetRandom turns a parameter on, retunes
 * it or turns it off. It also clamps the allowed range to the parameter's Min and Max and adds the
 * parameter to its list or removes it. UpdateRandom runs on every Helper.NewBreath and writes the
 * drawn values to the model controls inside one Vr3Helper set. The two config-change handlers move
 * randomization between a combined parameter and its split counterparts by calling SetRandom.
 * Every method that reads or changes the lists first takes one semaphore, so a breath update never
 * iterates a list that SetRandom is changing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static AltaLor.SDK.DataModels.LungModelData;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using Microsoft.Extensions.Logging;
using static AltaLor.SDK.DataModels.SpontBreathData;
using System.Threading.Tasks;
using System.Threading;

namespace AltaLor.SDK.FunctionClasses
{
    /// <summary>
    /// Owns the randomized parameter lists and the lock that guards them; one instance subscribes
    /// itself to model configuration events and the static per-breath event when it is built.
    /// </summary>
    public class RandomizationControl
    {
        //Randomization
        private readonly SemaphoreSlim _randomCollectionLock = new(1, 1);
        /// <summary>
        /// Source of the current lung model parameter collection, which is looked up by parameter
        /// name, and the sink for every lung model value write.
        /// </summary>
        private readonly LungModelControl _lungModelControl;
        /// <summary>
        /// Source and sink for spontaneous breath parameters, used the same way as the lung model
        /// control.
        /// </summary>
        private readonly SpontBreathControl _spontBreathControl;
        /// <summary>
        /// Used to push the whole state to the client after each SetRandom call.
        /// </summary>
        private readonly Helper _helper;
        /// <summary>
        /// The logger comes from a factory built with an empty configuration, so no providers are
        /// added here.
        /// </summary>
        private readonly ILogger _logger = LoggerFactory.Create(builder => { }).CreateLogger<RandomizationControl>();

        /// <summary>
        /// Holds the same LungModelParam objects that the lung model collection holds, so setting a
        /// flag or value through an entry here changes the model's parameter too.
        /// </summary>
        private List<LungModelParam> _randomizedLungModelParams;
        /// <summary>
        /// The setter replaces the whole list, and any code holding the old list no longer sees the
        /// changes made here.
        /// </summary>
        public List<LungModelParam> RandomizedLungModelParams { get => _randomizedLungModelParams; set { _randomizedLungModelParams = value; } }

        private List<SpontBreathParam> _randomizedSpontBreathParams;
        public List<SpontBreathParam> RandomizedSpontBreathParams { get => _randomizedSpontBreathParams; set => _randomizedSpontBreathParams = value; }
        /// <summary>
        /// Exposed so outside code can hold the same lock while it reads or changes the randomized
        /// lists.
        /// </summary>
        public SemaphoreSlim RandomCollectionLock => _randomCollectionLock;

        /// <summary>
        /// Both lists start empty, so UpdateRandom does nothing on a breath until SetRandom adds a
        /// parameter.
        /// </summary>
        public RandomizationControl(LungModelControl lungModelControl, SpontBreathControl spontBreathControl, Helper helper)
        {
            _lungModelControl = lungModelControl;
            _spontBreathControl = spontBreathControl;
            _helper = helper;
            _randomizedLungModelParams = new List<LungModelParam>();
            _randomizedSpontBreathParams = new List<SpontBreathParam>();
            //subscribe to the config changed events

            _lungModelControl.InEqOutChanged += _lungModelControl_InEqOutChanged;
            // Both config handlers are async void and each SetRandom they call takes and releases
            // the lock on its own, so a breath may fall between two of their steps.
            _lungModelControl.OneCompChanged += _lungModelControl_OneCompChanged;
            // One draw per breath.
            Helper.NewBreath += UpdateRandom;
        }

        /// <summary>
        /// Moves compliance randomization between the single "Compliance" parameter and the "Left
        /// Compliance" / "Right Compliance" pair when the one-compartment setting flips.
        /// </summary>
        private async void _lungModelControl_OneCompChanged(object sender, bool oneComp)
        {
            var compliance = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Compliance");
            var cLeft = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Compliance");
            var cRight = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Compliance");

            if (oneComp)
            {
                // The combined amplitude is the sum of the two side amplitudes, with a missing one
                // counted as 0. For example, left 2 and right 3 give compliance an amplitude of 5.
                var totalAmp = (cLeft.RandomAmplitude.HasValue ? cLeft.RandomAmplitude.Value : 0) + (cRight.RandomAmplitude.HasValue ? cRight.RandomAmplitude.Value : 0);
                // If neither side was randomized, compliance keeps its own amplitude. If that is
                // also absent, totalAmp stays 0 and the SetRandom below turns compliance
                // randomization off.
                if(totalAmp == 0 && compliance.RandomAmplitude.HasValue)
                    totalAmp = compliance.RandomAmplitude.Value;

                // Compliance is set before the two sides are zeroed. Zeroing a side that is in the
                // list puts its value back to its base value and writes that to the model.
                await SetRandom(compliance.Module, compliance.Name, totalAmp);
                await SetRandom(cLeft.Module, cLeft.Name, 0);
                await SetRandom(cRight.Module, cRight.Name, 0);
            }
            else
            {
                // Going back to two compartments only splits anything when compliance itself is
                // randomized; otherwise the side parameters stay as they are.
                if (compliance.Randomized)
                {
                    // Each side gets half the amplitude, so compliance amplitude 6 gives 3 to the
                    // left side and 3 to the right. Compliance is then turned off.
                    var splitAmplitude = compliance.RandomAmplitude.Value / 2.0;
                    await SetRandom(cLeft.Module, cLeft.Name, splitAmplitude);
                    await SetRandom(cRight.Module, cRight.Name, splitAmplitude);
                    await SetRandom(compliance.Module, compliance.Name, 0);
                }
            }
        }

        /// <summary>
        /// Moves resistance randomization between a single parameter and its separate inspiratory
        /// and expiratory parameters for the trachea and, with two compartments, each branch, when
        /// the inspiration-equals-expiration setting flips.
        /// </summary>
        private async void _lungModelControl_InEqOutChanged(object sender, bool inEqOut)
        {
            //get all the values
            //we'll handle all the cases here on the randomization for the two types of resistance
            var trachea = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Trachea");
            // FirstOrDefault returns the first parameter whose name matches exactly, so these
            // names must match the lung model entries exactly, including case and the trailing
            // period.
            var tracheaInsp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Trachea insp.");
            var tracheaExp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Trachea exp.");

            // When true, only the inspiratory parameter's Randomized flag is checked, and its
            // amplitude becomes the combined parameter's amplitude. Any amplitude on the
            // expiratory parameter is dropped when it is zeroed.
            if (inEqOut == true)
            {
                //if this was randomized, we need to set it as the resistance for insp, exp
                if (tracheaInsp.Randomized)
                {
                    // The trachea keeps its own base value while taking on the inspiratory
                    // amplitude. Both split parameters are then set to 0, which takes them off the
                    // list.
                    await SetRandom(trachea.Module, trachea.Name, (double)tracheaInsp.RandomAmplitude, null, trachea.BaseValue).ConfigureAwait(false);
                    await SetRandom(tracheaInsp.Module, tracheaInsp.Name, 0);
                    await SetRandom(tracheaExp.Module, tracheaExp.Name, 0);
                }

                // Branches are only handled when the "One Compartment" value, lowercased, is
                // "false". Any other value, for example "true" or an empty string, skips both
                // branch blocks.
                if (_lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "One Compartment").Value.ToLower() == "false")
                {
                    var rightInsp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch insp.");

                    if (rightInsp.Randomized)
                    {
                        var right = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch");
                        var rightExp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch exp.");

                        // For a branch, the inspiratory parameter's base value is passed in and
                        // becomes the combined branch's base value along with its amplitude.
                        await SetRandom(right.Module, right.Name, (double)rightInsp.RandomAmplitude, null, rightInsp.BaseValue);
                        await SetRandom(rightInsp.Module, rightInsp.Name, 0);
                        await SetRandom(rightExp.Module, rightExp.Name, 0);
                    }

                    var leftInsp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch insp.");

                    if (leftInsp.Randomized)
                    {
                        var left = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch");
                        var leftExp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch exp.");

                        await SetRandom(left.Module, left.Name, (double)leftInsp.RandomAmplitude, null, leftInsp.BaseValue);
                        await SetRandom(leftInsp.Module, leftInsp.Name, 0);
                        await SetRandom(leftExp.Module, leftExp.Name, 0);
                    }
                }
            }
            else
            {
                //if this was randomized, we need to set it as the resistance for insp, exp
                if (trachea.Randomized)
                {
                    // Going to separate resistances copies the trachea's amplitude and base value
                    // to both the inspiratory and expiratory parameters, then turns the trachea
                    // off.
                    await SetRandom(tracheaInsp.Module, tracheaInsp.Name, (double)trachea.RandomAmplitude, null, trachea.BaseValue);
                    await SetRandom(tracheaExp.Module, tracheaExp.Name, (double)trachea.RandomAmplitude, null, trachea.BaseValue);
                    // Convert.ToString on a string returns the same text, so this call matches by
                    // the trachea's module and name like the other calls.
                    await SetRandom(System.Convert.ToString(trachea.Module), System.Convert.ToString(trachea.Name), 0);
                }

                if (_lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "One Compartment").Value.ToLower() == "false")
                {
                    var right = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch");

                    if (right.Randomized)
                    {
                        var rightInsp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch insp.");
                        var rightExp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Right Branch exp.");

                        await SetRandom(rightInsp.Module, rightInsp.Name, (double)right.RandomAmplitude, null, right.BaseValue);
                        await SetRandom(rightExp.Module, rightExp.Name, (double)right.RandomAmplitude, null, right.BaseValue);
                        await SetRandom(right.Module, right.Name, 0);
                    }

                    var left = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch");

                    if (left.Randomized)
                    {
                        var leftInsp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch insp.");
                        var leftExp = _lungModelControl.CurrentLungModel.LungModel.FirstOrDefault(param => param.Name == "Left Branch exp.");

                        await SetRandom(leftInsp.Module, leftInsp.Name, (double)left.RandomAmplitude, null, left.BaseValue);
                        await SetRandom(leftExp.Module, leftExp.Name, (double)left.RandomAmplitude, null, left.BaseValue);
                        await SetRandom(left.Module, left.Name, 0);
                    }
                }
            }

        }

        //The only difference between setting the randomization manually and the
        //prescribed randomization is to add/remove from the lists, so I'm combining these
        //so we don't repeat all of these for the data
        public async Task RemoveAllRandomization()
        {
            // Holding the lock across both loops and both Clear calls means a breath update sees
            // either the full lists or empty ones, never a half-cleared state.
            await _randomCollectionLock.WaitAsync();
            foreach (var param in _randomizedLungModelParams)
            {
                param.Randomized = false;
            }
            foreach (var param in _randomizedSpontBreathParams)
            {
                param.Randomized = false;
            }

            // Only the flags and lists change here. Parameter values, amplitudes and seeds are
            // left as they are, and neither the model controls nor the client are sent an update.
            _randomizedLungModelParams.Clear();
            _randomizedSpontBreathParams.Clear();
            _randomCollectionLock.Release();
        }

        /// <summary>
        /// Turns randomization on for a parameter (amplitude not 0), retunes it, or turns it off
        /// (amplitude 0). The module string chooses which collection is searched; an unmatched
        /// module changes nothing but still releases the lock and updates the client.
        /// </summary>
        public async Task SetRandom(string module, string name, double amplitude, int? seed = null, string baseVal = null, bool isFromRandStopTimer = false)
        {
            await _randomCollectionLock.WaitAsync();
            // The lung model branch and the spont breath branch below follow the same pattern, but
            // only the lung model branch applies baseVal.
            if (module == "(lung_model)")
            {
                // SingleOrDefault throws if two parameters share the name; a missing name gives
                // null and takes the logged early return.
                var curr = _lungModelControl.CurrentLungModel.LungModel.SingleOrDefault(param => param.Name == name);
                if (curr == null)
                {
                    _logger.LogError("Error randomizing lung model parameter " + name);
                    _randomCollectionLock.Release();
                    await _helper.UpdateVr3ForClient();
                    return;
                }

                // A given seed is stored before the branches below. It is only used to build a
                // generator in the branch where the parameter is not randomized yet.
                if (seed != null)
                {
                    curr.RandomSeed = seed.Value;
                }
                // The base value is set before the range is worked out, so the new range is
                // centered on it.
                if (baseVal != null)
                {
                    curr.BaseValue = baseVal;
                }

                //we are "unrandomizing" this, so we need to remove it from the list
                if (amplitude == 0)
                {
                    // The flag and amplitude are cleared even when the parameter is not in the
                    // list. The value is reset to base and sent to the model only when it is in
                    // the list.
                    curr.Randomized = false;
                    curr.RandomAmplitude = null;

                    //If the list contains the parameter, then we need to remove it
                    if (_randomizedLungModelParams.SingleOrDefault(x => x.Name == name) != null)
                    {
                        //I believe we need to do this here, otherwise we'll remove element in enumeration
                        if (!isFromRandStopTimer)
                        {
                            // With isFromRandStopTimer set, the entry stays in the list while
                            // being turned off, so this call does not change a list that a caller
                            // is iterating.
                            _randomizedLungModelParams.Remove(_randomizedLungModelParams.SingleOrDefault(x => x.Name == name));
                        }


                        //reset the value to the base value
                        curr.Value = curr.BaseValue;
                        // Sends the restored base value to the lung model so the last drawn value
                        // does not stay in effect.
                        _lungModelControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                }
                else
                {
                    //if it's already randomized, update the range and return
                    if (curr.Randomized)
                    {
                        // Already randomized: the generator and list entry stay as they are, so
                        // the draw sequence goes on. Only the value, amplitude and range change,
                        // and the next breath draws within the new range.
                        curr.Value = curr.BaseValue;
                        curr.RandomAmplitude = amplitude;

                        // The range is base plus or minus amplitude, clamped to Min and Max. For
                        // base "10", Min "0", Max "12" and amplitude 3, RandomMin is 7 and
                        // RandomMax is 12 rather than 13.
                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);
                    }
                    //update and return
                    else if (curr.RandomSeed.HasValue)
                    {
                        // Seeding from the stored seed gives the same draw sequence each time the
                        // parameter is turned on with that seed.
                        curr.RandomNumGenerator = new Random((int)curr.RandomSeed);
                        curr.Value = curr.BaseValue;
                        curr.RandomAmplitude = amplitude;

                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);

                        curr.Randomized = true;
                        _randomizedLungModelParams.Add(curr);
                        _lungModelControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                    //we need a new number generator
                    else
                    {
                        // With no seed stored, the generator is seeded from the tick count and a
                        // tick count is stored as RandomSeed. Later calls then take the seeded
                        // branch above.
                        curr.RandomNumGenerator = new Random(Environment.TickCount);
                        curr.RandomSeed = Environment.TickCount;
                        curr.RandomAmplitude = amplitude;
                        curr.Value = curr.BaseValue;

                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);

                        curr.Randomized = true;
                        _randomizedLungModelParams.Add(curr);
                        _lungModelControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                }
            }
            else if (module == "(spont_breath)")
            {
                // Spontaneous breath parameters follow the same steps, but no baseVal is applied
                // in this branch.
                var curr = _spontBreathControl.CurrentSpontBreath.SpontBreath.SingleOrDefault(param => param.Name == name);
                if (curr == null)
                {
                    _logger.LogError("Error randomizing spont breath parameter " + name);
                    _randomCollectionLock.Release();
                    await _helper.UpdateVr3ForClient();
                    return;
                }

                // As with lung model parameters, the seed only matters when a new generator is
                // built.
                if (seed != null)
                {
                    curr.RandomSeed = seed.Value;
                }


                //we are "unrandomizing" this, so we need to remove it from the list
                if (amplitude == 0)
                {
                    curr.Randomized = false;
                    curr.RandomAmplitude = null;

                    //If the list contains the parameter, then we need to remove it
                    if (_randomizedSpontBreathParams.SingleOrDefault(x => x.Name == name) != null)
                    {
                        // Same list-keeping rule as the lung model branch: the stop timer flag
                        // keeps the entry in the list.
                        if (!isFromRandStopTimer)
                        {
                            _randomizedSpontBreathParams.Remove(_randomizedSpontBreathParams.SingleOrDefault(x => x.Name == name));
                        }


                        //reset the value to the base value
                        curr.Value = curr.BaseValue.ToString();
                        // The spont breath control's write method is named UpdateLungModel and
                        // here takes the restored base value.
                        _spontBreathControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                }
                else
                {
                    //if it's already randomized, update the range
                    if (curr.Randomized)
                    {
                        // Unlike the lung model branch, the already-randomized case here also
                        // checks the list.
                        curr.Value = curr.BaseValue;
                        curr.RandomAmplitude = amplitude;

                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);

                        // A parameter can be flagged as randomized without being in the list; in
                        // that case it is added and its base value is sent so breath draws start
                        // for it.
                        if (_randomizedSpontBreathParams.SingleOrDefault(x => x.Name == name) == null)
                        {
                            //need to add it if it didn't previously have it to get it going, but only if it's not already in there
                            _randomizedSpontBreathParams.Add(curr);
                            _spontBreathControl.UpdateLungModel(curr.Name, curr.Value);
                        }
                    }
                    else if (curr.RandomSeed.HasValue)
                    {
                        //update and return
                        curr.RandomNumGenerator = new Random((int)curr.RandomSeed);
                        // Same reproducible start from the stored seed as in the lung model
                        // branch.
                        curr.Value = curr.BaseValue;
                        curr.RandomAmplitude = amplitude;

                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);

                        curr.Randomized = true;
                        _randomizedSpontBreathParams.Add(curr);
                        _spontBreathControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                    //we need a new number generator
                    else
                    {
                        // Same tick count seeding as in the lung model branch, which also stores a
                        // seed for later calls.
                        curr.RandomNumGenerator = new Random(Environment.TickCount);
                        curr.RandomSeed = Environment.TickCount;
                        curr.RandomAmplitude = amplitude;
                        curr.Value = curr.BaseValue;

                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - amplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - amplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + amplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + amplitude);

                        curr.Randomized = true;
                        _randomizedSpontBreathParams.Add(curr);
                        _spontBreathControl.UpdateLungModel(curr.Name, curr.Value);
                    }
                }
            }

            // The lock is released before the client update, so the awaited update does not hold
            // up breath draws or other SetRandom calls.
            _randomCollectionLock.Release();

            // The client update runs on every path through this method that reaches it, including
            // when the module matched neither branch.
            await _helper.UpdateVr3ForClient();
        }

        /// <summary>
        /// Runs once per breath from Helper.NewBreath and draws a new value for every parameter in
        /// both lists.
        /// </summary>
        private async void UpdateRandom(object sender, EventArgs e)
        {
            // Holding the lock across both loops matters because adding or removing list items
            // during a foreach throws InvalidOperationException.
            await _randomCollectionLock.WaitAsync();

            //block the sending of changes until it completes, use a lock
            if(_randomizedSpontBreathParams.Count > 0 || _randomizedLungModelParams.Count > 0)
            {
                bool updateCurrentIn = false;
                Console.WriteLine("BEGIN RANDOMIZATION");

                // All writes of one breath sit between BeginSet and EndSet, which mark them as one
                // set of changes for the model.
                Vr3Helper.BeginSet();
                foreach (var param in _randomizedLungModelParams)
                {
                    // NextDouble returns a value in [0, 1), so each draw lands between the lower
                    // bound (inclusive) and the upper bound (exclusive).
                    var rand = param.RandomNumGenerator.NextDouble();
                    //if someone changed the configuration, we can't operate on the data, it's strings most of the time
                    string value = "0";
                    // A trending parameter draws within plus or minus the amplitude around its
                    // current value rather than its base value. For value 10, amplitude 2 and rand
                    // 0.25, the draw is 9, and the next breath centers on 9. This range is not
                    // clamped to Min and Max.
                    if (param.Trending)
                    {
                        value = ((rand * ((System.Convert.ToDouble(param.Value) + (double)param.RandomAmplitude) - (System.Convert.ToDouble(param.Value) - (double)param.RandomAmplitude))) + (System.Convert.ToDouble(param.Value) - (double)param.RandomAmplitude)).ToString();
                        // The trend-complete handler is attached with += on every breath while the
                        // parameter is trending.
                        param.LMTrendComplete += LungModelParam_TrendComplete;
                    }
                    else
                        value = ((rand * (param.RandomMax - param.RandomMin) + param.RandomMin)).ToString();
                    // The stored value becomes the string form of the double draw. Non-trending
                    // example: RandomMin 7, RandomMax 12 and rand 0.4 give 9.
                    param.Value = value;
                    _lungModelControl.UpdateLungModel(param.Name, param.Value);
                }

                // Spontaneous breath parameters are drawn the same way, after all the lung model
                // parameters for this breath.
                foreach (var param in _randomizedSpontBreathParams)
                {
                    updateCurrentIn = true;
                    var rand = param.RandomNumGenerator.NextDouble();
                    string value = "0";

                    if (param.Trending)
                    {
                        value = ((rand * ((System.Convert.ToDouble(param.Value) + (double)param.RandomAmplitude) - (System.Convert.ToDouble(param.Value) - (double)param.RandomAmplitude))) + (System.Convert.ToDouble(param.Value) - (double)param.RandomAmplitude)).ToString();
                        param.SBTrendComplete += SpontBreathParam_TrendComplete;
                    }
                    else
                        value = ((rand * (param.RandomMax - param.RandomMin) + param.RandomMin)).ToString();
                    param.Value = value;
                    _spontBreathControl.UpdateLungModel(param.Name, param.Value);
                }
                // EndSet only runs when at least one list had entries; with both lists empty,
                // neither BeginSet nor EndSet is called.
                Vr3Helper.EndSet();
                Console.WriteLine("END RANDOMIZATION");
            }

            _randomCollectionLock.Release();

        }

        /// <summary>
        /// Changes a parameter's base value and, if it is randomized, re-centers its clamped range
        /// on the new base value. The current value is not changed, and neither the model controls
        /// nor the client are sent an update, so the change shows on the next breath draw.
        /// </summary>
        public async Task UpdateRandomValues(string module, string name, string value)
        {
            await _randomCollectionLock.WaitAsync();

            if (module == "(lung_model)")
            {
                var curr = _lungModelControl.CurrentLungModel.LungModel.SingleOrDefault(param => param.Name == name);
                if (curr == null)
                {
                    _logger.LogError("Error randomizing lung model parameter " + name);
                    _randomCollectionLock.Release();
                    return;
                }
                else
                {
                    //update base value
                    curr.BaseValue = value;

                    //update randomization
                    if (curr.Randomized)
                    {
                        // Amplitude 3 with a new base "5" and Min "4" gives RandomMin 4 (clamped
                        // up from 2) and RandomMax 8, provided Max is at least 8.
                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - (double)curr.RandomAmplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - (double)curr.RandomAmplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + (double)curr.RandomAmplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + (double)curr.RandomAmplitude);
                    }
                }
            }
            else if (module == "(spont_breath)")
            {
                var curr = _spontBreathControl.CurrentSpontBreath.SpontBreath.SingleOrDefault(param => param.Name == name);
                if (curr == null)
                {
                    _logger.LogError("Error randomizing spont breath parameter " + name);
                    _randomCollectionLock.Release();
                    return;
                }
                else
                {
                    //update base value
                    curr.BaseValue = value;
                    // A parameter that is not randomized only gets its base value stored here.
                    if (curr.Randomized)
                    {
                        curr.RandomMin = (System.Convert.ToDouble(curr.BaseValue) - (double)curr.RandomAmplitude < System.Convert.ToDouble(curr.Min) ? System.Convert.ToDouble(curr.Min) : System.Convert.ToDouble(curr.BaseValue) - (double)curr.RandomAmplitude);
                        curr.RandomMax = (System.Convert.ToDouble(curr.BaseValue) + (double)curr.RandomAmplitude > System.Convert.ToDouble(curr.Max) ? System.Convert.ToDouble(curr.Max) : System.Convert.ToDouble(curr.BaseValue) + (double)curr.RandomAmplitude);
                    }
                }
            }

            _randomCollectionLock.Release();
        }

        /// <summary>
        /// Called when a lung model parameter's trend finishes. It moves the center of future draws
        /// to the trend's end value.
        /// </summary>
        public void LungModelParam_TrendComplete(object sender, EventArgs e)
        {
            //when the trend is complete, this will fire, and we need to update the randomization to be "back to the base"
            var c = sender as LungModelParam;

            //change the randomization to be around this number with the same amplitude
            c.BaseValue = c.TrendEndValue;

            //make sure the random amplitudes are around the correct number now, fringe case if there is no amplitude and it was a one time change
            if (c.RandomAmplitude != null)
            {
                // Unlike SetRandom, this range is not clamped to Min and Max. End value 20 with
                // amplitude 3 gives exactly 17 to 23.
                c.RandomMin = (System.Convert.ToDouble(c.BaseValue) - (double)c.RandomAmplitude);
                c.RandomMax = (System.Convert.ToDouble(c.BaseValue) + (double)c.RandomAmplitude);
            }
            else
            {
                // With no amplitude, the range collapses to the end value, so non-trending draws
                // return the end value itself.
                c.RandomMin = System.Convert.ToDouble(c.BaseValue);
                c.RandomMax = System.Convert.ToDouble(c.BaseValue);
            }
            //reset the randomization values, since we had that complete, set it to this value
            //need to have the values reset so a set trending only calls one single time
            Console.WriteLine($"{c.Name} trend is complete so reset random info");
        }

        /// <summary>
        /// Same re-centering as the lung model handler, applied to spontaneous breath parameters
        /// whose trend has finished.
        /// </summary>
        public void SpontBreathParam_TrendComplete(object sender, EventArgs e)
        {
            //when the trend is complete, this will fire, and we need to update the randomization to be "back to the base"
            var c = sender as SpontBreathParam;

            //change the randomization to be around this number with the same amplitude
            c.BaseValue = c.TrendEndValue;

            //make sure the random amplitudes are around the correct number now, fringe case if there is no amplitude and it was a one time change
            if (c.RandomAmplitude != null)
            {
                c.RandomMin = (System.Convert.ToDouble(c.BaseValue) - (double)c.RandomAmplitude);
                c.RandomMax = (System.Convert.ToDouble(c.BaseValue) + (double)c.RandomAmplitude);
            }
            else
            {
                c.RandomMin = System.Convert.ToDouble(c.BaseValue);
                c.RandomMax = System.Convert.ToDouble(c.BaseValue);
            }


            //need to have the values reset so a set trending only calls one single time
            Console.WriteLine($"{c.Name} trend is complete so reset random info");
        }
    }
}

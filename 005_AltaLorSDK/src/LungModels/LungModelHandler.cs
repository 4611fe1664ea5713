/*
 * Acts as a single entry point for the lung-model and spontaneous-breathing subsystems, forwarding
 * parameter, trend, randomization and apnea requests to the control objects it receives. All
 * dependencies and the OnDataReceived event are static, so every instance shares them and the most
 * recently constructed handler decides which controls are used. Saving reads the live VR3 module
 * variables and substitutes the stored base value for any randomized parameter. It then rebuilds
 * the model's randomization records, recomputes the simplified summary (resistance, compliance,
 * effort, rate, inspiratory time) and either serializes the model to JSON or returns a new model.
 * Parameter changes go either into a timed trend or straight to the owning control, and each such
 * path ends by stopping the scenario condition timer.
 */
using AltaLor.SDK.DataModels;
using AltaLor.SDK.Enums;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Models;
using System.Text.Json;
using AltaLor.SDK.Scenario;
using AltaLor.SDK.Asl;

namespace AltaLor.SDK.LungModels;

public class LungModelHandler
{
    public delegate void DataReceivedEvent(SDKDataReceivedEventArgs sdkDataReceivedEventArgs);
    /// <summary>
    /// Raised by UpdateSimplifiedLungModel with the recalculated summary; being static, one
    /// subscription receives events from every handler instance.
    /// </summary>
    public static event DataReceivedEvent OnDataReceived;

    #region Data Controls
    /// <summary>
    /// Static fields are shared by all instances. Each constructor call overwrites all eight, so
    /// earlier instances start using the newer dependencies.
    /// </summary>
    static LungModelControl _lungModelControl;
    static SpontBreathControl _spontBreathControl;
    static Helper _helper;
    static RandomizationControl _randomizationControl;
    static TrendingControl _trendingControl;
    static SettingsControl _settingsControl;
    static ScenarioControl _scenarioControl;
    static AslHandler _aslHandler;

    #endregion Data Controls
    public LungModelHandler(LungModelControl lungModelControl, SpontBreathControl spontBreathControl, Helper helper,
        RandomizationControl randomizationControl, TrendingControl trendingControl,
        SettingsControl settingsControl, ScenarioControl scenarioControl, AslHandler aslHandler)
    {
        _lungModelControl = lungModelControl;
        _spontBreathControl = spontBreathControl;
        _helper = helper;
        _randomizationControl = randomizationControl;
        _trendingControl = trendingControl;
        _settingsControl = settingsControl;
        _scenarioControl = scenarioControl;
        _aslHandler = aslHandler;
    }

    #region UPDATE LUNGMODELS/SIMPLIFIEDLUNGMODELS
    /// <summary>
    /// Recomputes the summary in place on model.SimplifiedLungModel, so that object must already
    /// exist. It reads values from model.LungModelParameters, which SaveLungModel replaces before
    /// calling this. Each lookup uses First, which throws InvalidOperationException if a required
    /// variable name is absent.
    /// </summary>
    private static SimplifiedLungModels UpdateSimplifiedLungModel(LungModel model)
    {
        var simplifiedLungModels = model.SimplifiedLungModel;

        var r0TracheaIn = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_trachea_in").Value);
        var r0LeftIn = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_left_in").Value);
        var r0RightIn = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_right_in").Value);
        // The trachea value is added to the reciprocals of the left and right values. A zero or
        // negative side contributes nothing instead of dividing by zero. Example: trachea 5, left
        // 0.25, right 0.5 gives 5 + 4 + 2 = 11.
        simplifiedLungModels.ResistanceIn = r0TracheaIn + (r0LeftIn > 0 ? 1 / r0LeftIn : 0) + (r0RightIn > 0 ? 1 / r0RightIn : 0);
        simplifiedLungModels.ResistanceIn = Math.Round(simplifiedLungModels.ResistanceIn);
        var r0TracheaOut = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_trachea_out").Value);
        var r0LeftOut = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_left_out").Value);
        var r0RightOut = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "r_right_out").Value);
        simplifiedLungModels.ResistanceOut = r0TracheaOut + (r0LeftOut > 0 ? 1 / r0LeftOut : 0) + (r0RightOut > 0 ? 1 / r0RightOut : 0);
        simplifiedLungModels.ResistanceOut = Math.Round(simplifiedLungModels.ResistanceOut);

        // Each side's compliance is 1000 divided by its parameter, e.g. 50 gives 20 and 40 gives
        // 25, for a total of 45. A zero parameter yields infinity, because this is double
        // division.
        var leftCompliance = 1000 / Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "c_left_s0_a1").Value);
        var rightCompliance = 1000 / Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "c_right_s0_a1").Value);
        simplifiedLungModels.Compliance = leftCompliance + rightCompliance;
        // Obstructive and custom patients keep one decimal of compliance; all other types are
        // rounded to a whole number.
        if (model.PatientTypeId == (int)PatientTypeId.Obstructive || model.PatientTypeId == (int)PatientTypeId.Custom) // OBSTRUCTIVE OR CUSTOM
        {
            simplifiedLungModels.Compliance = Math.Round(simplifiedLungModels.Compliance, 1);
        }
        else
        {
            simplifiedLungModels.Compliance = Math.Round(simplifiedLungModels.Compliance);
        }

        simplifiedLungModels.Effort = Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "spont_insp_pressure").Value);
        // Rounds effort up to the next multiple of 0.5, e.g. 3.2 becomes ceil(6.4) = 7, times 0.5
        // = 3.5. A value already on a 0.5 step stays unchanged.
        simplifiedLungModels.Effort = Math.Ceiling(simplifiedLungModels.Effort / 0.5d) * 0.5d;

        simplifiedLungModels.RespiratoryRate = Math.Round(Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "breathing_rate").Value));

        // Breath period in seconds times the insp_rise percentage, e.g. rate 12 gives 60 / 12 = 5
        // s, and insp_rise 30 gives 5 × 0.30 = 1.5 s. A rate that rounds to 0 makes the period
        // infinite.
        simplifiedLungModels.InspTime = Convert.ToDouble((60 / simplifiedLungModels.RespiratoryRate)) * (Convert.ToDouble(model.LungModelParameters.First(x => x.VariableName == "insp_rise").Value) / 100);
        simplifiedLungModels.InspTime = Math.Round(simplifiedLungModels.InspTime, 1);

        // Notifies subscribers with the updated summary, tagged as a database API call, before it
        // is returned to the caller.
        var args = new SDKDataReceivedEventArgs()
        {
            Data = simplifiedLungModels,
            CallType = "DbApiCall",
            MethodName = "UpdateSimplifiedLungModels"
        };
        OnDataReceived?.Invoke(args);

        return simplifiedLungModels;
    }
    /// <summary>
    /// Same arithmetic as UpdateSimplifiedLungModel, but it builds a new summary object and takes
    /// the patient type as a raw int. Here too, 4 and 5 (obstructive, custom) receive the one-decimal
    /// compliance rounding.
    /// </summary>
    private static SimplifiedLungModels CreateSimplifiedLungModel(List<LungModelParameters> parameters, int patientType)
    {
        // Unlike UpdateSimplifiedLungModel, this raises no OnDataReceived event; the caller
        // assigns the result and its id.
        var newSimplifiedLungModels = new SimplifiedLungModels();

        var r0TracheaIn = Convert.ToDouble(parameters.First(x => x.VariableName == "r_trachea_in").Value);
        var r0LeftIn = Convert.ToDouble(parameters.First(x => x.VariableName == "r_left_in").Value);
        var r0RightIn = Convert.ToDouble(parameters.First(x => x.VariableName == "r_right_in").Value);
        newSimplifiedLungModels.ResistanceIn = r0TracheaIn + (r0LeftIn > 0 ? 1 / r0LeftIn : 0) + (r0RightIn > 0 ? 1 / r0RightIn : 0);
        newSimplifiedLungModels.ResistanceIn = Math.Round(newSimplifiedLungModels.ResistanceIn);
        var r0TracheaOut = Convert.ToDouble(parameters.First(x => x.VariableName == "r_trachea_out").Value);
        var r0LeftOut = Convert.ToDouble(parameters.First(x => x.VariableName == "r_left_out").Value);
        var r0RightOut = Convert.ToDouble(parameters.First(x => x.VariableName == "r_right_out").Value);
        newSimplifiedLungModels.ResistanceOut = r0TracheaOut + (r0LeftOut > 0 ? 1 / r0LeftOut : 0) + (r0RightOut > 0 ? 1 / r0RightOut : 0);
        newSimplifiedLungModels.ResistanceOut = Math.Round(newSimplifiedLungModels.ResistanceOut);

        var leftCompliance = 1000 / Convert.ToDouble(parameters.First(x => x.VariableName == "c_left_s0_a1").Value);
        var rightCompliance = 1000 / Convert.ToDouble(parameters.First(x => x.VariableName == "c_right_s0_a1").Value);
        newSimplifiedLungModels.Compliance = leftCompliance + rightCompliance;
        if (patientType == 4 || patientType == 5) // OBSTRUCTIVE OR CUSTOM
        {
            newSimplifiedLungModels.Compliance = Math.Round(newSimplifiedLungModels.Compliance, 1);
        }
        else
        {
            newSimplifiedLungModels.Compliance = Math.Round(newSimplifiedLungModels.Compliance);
        }

        newSimplifiedLungModels.Effort = Convert.ToDouble(parameters.First(x => x.VariableName == "spont_insp_pressure").Value);
        newSimplifiedLungModels.Effort = Math.Ceiling(newSimplifiedLungModels.Effort / 0.5d) * 0.5d;

        newSimplifiedLungModels.RespiratoryRate = Math.Round(Convert.ToDouble(parameters.First(x => x.VariableName == "breathing_rate").Value));

        newSimplifiedLungModels.InspTime = Convert.ToDouble((60 / newSimplifiedLungModels.RespiratoryRate)) * (Convert.ToDouble(parameters.First(x => x.VariableName == "insp_rise").Value) / 100);
        newSimplifiedLungModels.InspTime = Math.Round(newSimplifiedLungModels.InspTime, 1);

        return newSimplifiedLungModels;
    }
    #endregion UPDATE LUNGMODELS/SIMPLIFIEDLUNGMODELS

    public void RemoveAllRandomization()
    {
        _randomizationControl.RemoveAllRandomization();
    }
    public void RemoveAllTrends()
    {
        _trendingControl.RemoveAllTrends();
    }

    public PatientConditions SetLungModelParameters(LungModel lungModel, PatientConditions firstCondition)
    {
        return _lungModelControl.SetLungModelParameters(lungModel, firstCondition);
    }

    /// <summary>
    /// Builds the persisted form of an existing model and returns its id with the JSON of the whole
    /// model. The model's patient type is overwritten with the type of the helper's active lung
    /// model.
    /// </summary>
    public DMMapData SaveLungModel(LungModel lungModel)
    {
        lungModel.PatientTypeId = _helper.ActiveLungModel.PatientType.PatientTypeId;

        lungModel.DateModified = DateTime.Now;
        var lungModelParameters = new List<LungModelParameters>();
        // Only the two modules owned by the lung-model and spontaneous-breath controls are saved.
        // Variables with no matching stored parameter are logged and skipped. Because the list is
        // replaced afterwards, those variables are absent from the saved model.
        foreach (var module in Vr3Helper.VR3Handler.Modules.Where(mod => mod.Key == "(lung_model)" || mod.Key == "(spont_breath)"))
        {
            foreach (var variable in Vr3Helper.VR3Handler.Modules[module.Key].Variables)
            {
                var param = lungModel.LungModelParameters?.FirstOrDefault(var => var.Module == module.Key && var.VariableName == variable.Key);
                if (param is null)
                {
                    Console.WriteLine("NO MATCH FOR " + module.Key + " : " + variable.Key);
                    continue;
                }

                // Använd randomized och basevalue som finns i _randomizationsControl istället för vr3:an för att uppdatera LungModelParameters
                if (module.Key == "(lung_model)")
                {
                    // When the control has an entry for this variable, a randomized one stores its
                    // base value and any other stores the live VR3 value. Without an entry, the
                    // parameter keeps the value it already had.
                    var lungModelValue = _lungModelControl?.CurrentLungModel?.LungModel?.FirstOrDefault(var => var.Module == module.Key && var.VR3name == variable.Key);
                    if (lungModelValue != null)
                    {
                        if (lungModelValue.Randomized)
                            param.Value = lungModelValue.BaseValue; // if randomized value is saved as denna istället för variable.Value.Value
                        else
                            param.Value = variable.Value.Value;
                    }
                }
                else if (module.Key == "(spont_breath)")
                {
                    var spontBreathValue = _spontBreathControl?.CurrentSpontBreath?.SpontBreath?.FirstOrDefault(var => var.Module == module.Key && var.VR3name == variable.Key);
                    if (spontBreathValue != null)
                    {
                        if (spontBreathValue.Randomized)
                            param.Value = spontBreathValue.BaseValue;
                        else
                            param.Value = variable.Value.Value;
                    }
                }

                lungModelParameters.Add(param);

            }
        }

        // Synchronizes randomization records with the control's current state. A randomized
        // parameter with no record gets a new one. An existing record has only its amplitude
        // refreshed, so its seed and base value stay as first saved. A non-randomized parameter
        // loses its record.
        foreach (var param in _lungModelControl.CurrentLungModel.LungModel)
        {
            // Records are matched by parameter name alone, so a lung-model and a spont-breath
            // parameter with the same name would share one record.
            var lungModelRandomization = lungModel.LungModelRandomization?.FirstOrDefault(x => x.ParameterName == param.Name);
            if (param.Randomized)
            {
                if (lungModelRandomization == null)
                {
                    lungModel.LungModelRandomization.Add(new LungModelRandomization()
                    {
                        LungModelId = lungModel.LungModelId,
                        Module = param.Module,
                        ParameterName = param.Name,
                        RandomAmplitude = param.RandomAmplitude.Value,
                        RandomSeed = param.RandomSeed.Value,
                        BaseValue = param.BaseValue
                    });
                }
                else
                {
                    lungModelRandomization.RandomAmplitude = param.RandomAmplitude.Value;
                }
            }
            else
            {
                if (lungModelRandomization != null)
                {
                    // Clears the record's back-reference to the model before taking it out of the
                    // collection.
                    lungModelRandomization.LungModel = null;
                    lungModel.LungModelRandomization.Remove(lungModelRandomization);
                }
            }
        }

        foreach (var param in _spontBreathControl.CurrentSpontBreath.SpontBreath)
        {
            var spontBreathRandomization = lungModel.LungModelRandomization?.FirstOrDefault(x => x.ParameterName == param.Name);
            if (param.Randomized)
            {
                if (spontBreathRandomization == null)
                {
                    lungModel.LungModelRandomization.Add(new LungModelRandomization()
                    {
                        LungModelId = lungModel.LungModelId,
                        Module = param.Module,
                        ParameterName = param.Name,
                        RandomAmplitude = param.RandomAmplitude.Value,
                        RandomSeed = param.RandomSeed.Value,
                        BaseValue = param.BaseValue
                    });
                }
                else
                {
                    spontBreathRandomization.RandomAmplitude = param.RandomAmplitude.Value;
                }
            }
            else
            {
                if (spontBreathRandomization != null)
                {
                    spontBreathRandomization.LungModel = null;
                    lungModel.LungModelRandomization.Remove(spontBreathRandomization);
                }
            }
        }

        // Must come before UpdateSimplifiedLungModel, which reads LungModelParameters and would
        // otherwise compute from the unfiltered list.
        lungModel.LungModelParameters = lungModelParameters;
        lungModel.SimplifiedLungModel = UpdateSimplifiedLungModel(lungModel);

        var ret = new DMMapData()
        {
            ID = lungModel.LungModelId,
            JsonData = JsonSerializer.Serialize(lungModel)
        };

        return ret;
    }
    /// <summary>
    /// Fills a new model from every VR3 module, not only the two saved by SaveLungModel. It creates
    /// a fresh parameter for each variable, adds randomization records and builds a new summary
    /// with a new id.
    /// </summary>
    public LungModel SaveAsLungModel(LungModel newModel)
    {
        var lungModelParameters = new List<LungModelParameters>();
        foreach (var module in Vr3Helper.VR3Handler.Modules)
        {
            foreach (var variable in Vr3Helper.VR3Handler.Modules[module.Key].Variables)
            {

                // Defaults to the live VR3 value. Only lung_model and spont_breath variables with
                // a matching control entry can swap in a base value when randomized.
                var newParamValue = variable.Value.Value;

                // Använd randomized och basevalue som finns i _randomizationsControl istället för vr3:an för att uppdatera LungModelParameters
                if (module.Key == "(lung_model)")
                {
                    var lungModelValue = _lungModelControl?.CurrentLungModel?.LungModel?.FirstOrDefault(var => var.Module == module.Key && var.VR3name == variable.Key);
                    if (lungModelValue != null)
                    {
                        if (lungModelValue.Randomized)
                            newParamValue = lungModelValue.BaseValue; // if randomized value is saved as denna istället för variable.Value.Value
                        else
                            newParamValue = variable.Value.Value;
                    }
                }
                else if (module.Key == "(spont_breath)")
                {
                    var spontBreathValue = _spontBreathControl?.CurrentSpontBreath?.SpontBreath?.FirstOrDefault(var => var.Module == module.Key && var.VR3name == variable.Key);
                    if (spontBreathValue != null)
                    {
                        if (spontBreathValue.Randomized)
                            newParamValue = spontBreathValue.BaseValue;
                        else
                            newParamValue = variable.Value.Value;
                    }
                }

                // The description is set to the variable key, and the min and max fields get the
                // literal "()".
                var param = new LungModelParameters()
                {
                    LungModelId = newModel.LungModelId,
                    Module = module.Key,
                    VariableDescription = variable.Key,
                    VariableName = variable.Key,
                    Value = newParamValue,
                    Units = variable.Value.Unit,
                    MinValue = "()",
                    MaxValue = "()"
                };

                // The parameter goes into the model's own collection and also into the local list.
                // Only the local list, holding this pass's parameters, feeds the summary.
                newModel.LungModelParameters.Add(param);

                lungModelParameters.Add(param);
            }
        }

        foreach (var param in _lungModelControl.CurrentLungModel.LungModel)
        {
            if (param.Randomized)
            {
                // These records carry no LungModelId, unlike those added by SaveLungModel.
                newModel.LungModelRandomization.Add(new LungModelRandomization()
                {
                    Module = param.Module,
                    ParameterName = param.Name,
                    RandomAmplitude = param.RandomAmplitude.Value,
                    RandomSeed = param.RandomSeed.Value,
                    BaseValue = param.BaseValue
                });
            }
        }
        foreach (var param in _spontBreathControl.CurrentSpontBreath.SpontBreath)
        {
            if (param.Randomized)
            {
                newModel.LungModelRandomization.Add(new LungModelRandomization()
                {
                    Module = param.Module,
                    ParameterName = param.Name,
                    RandomAmplitude = param.RandomAmplitude.Value,
                    RandomSeed = param.RandomSeed.Value,
                    BaseValue = param.BaseValue
                });
            }
        }
        // The summary uses the raw patient type id, and the same new Guid is stored on both the
        // model and its summary so the two reference each other.
        var updatedSimplified = CreateSimplifiedLungModel(lungModelParameters, newModel.PatientTypeId);
        newModel.SimplifiedLungModel = updatedSimplified;
        newModel.SimplifiedLungModelId = Guid.NewGuid();
        newModel.SimplifiedLungModel.SimplifiedLungModelId = newModel.SimplifiedLungModelId.Value;

        return newModel;
    }

    public void StoreLungModel()
    {
        _lungModelControl.StoreLungModel();
    }
    public void StoreSpontBreath()
    {
        _spontBreathControl.StoreSpontBreath();
    }


    // LungModelControl
    public async Task SetParam(string module, string name, string value)
    {
        // Om ska trendas och timePerChange != 0
        if (_helper.TimePerChange != 0 && name != "In Equals Out" && name != "One Compartment")
        {

            await _trendingControl.AddTrend(module, name, Convert.ToDouble(_helper.TimePerChange),
                Convert.ToDouble(value), (int)TrendType.LINEAR).ConfigureAwait(false);
        }
        else
        {
            // SingleOrDefault throws if more than one trend matches the module and name. An
            // immediate set first halts any running trend so it cannot overwrite the new value.
            var trendingParam = _trendingControl.Trends.SingleOrDefault(trend => trend.Module == module && trend.Name == name);
            if (trendingParam != null)
            {
                trendingParam.StopTrend();
            }

            // Randomization is updated before the control receives the value. A module other than
            // the two handled below changes no control but still refreshes the client.
            await _randomizationControl.UpdateRandomValues(module, name, value).ConfigureAwait(false);

            switch (module)
            {
                case "(spont_breath)":
                    await _spontBreathControl.SetParam(name, value).ConfigureAwait(false);
                    break;
                case "(lung_model)":
                    await _lungModelControl.SetParam(name, value).ConfigureAwait(false);
                    break;
            }
            await _helper.UpdateVr3ForClient();
        }

        // Both the trend and the immediate path end by stopping the scenario condition timer.
        await _scenarioControl.StopConditionTimer().ConfigureAwait(false);
    }

    /// <summary>
    /// Applies the amplitude through the randomization control and then pushes the VR3 state to the
    /// client.
    /// </summary>
    public async Task SetRandom(string module, string name, double amplitude, int? seed = null, string? baseVal = null, bool isFromRandStopTimer = false)
    {
        await _randomizationControl.SetRandom(module, name, Convert.ToDouble(amplitude),
                null, null, false).ConfigureAwait(false);

        await _helper.UpdateVr3ForClient();
    }

    // SpontBreathControl
    public async Task SetApnea(bool apnea)
    {
        // Entering apnea sets the Effort randomization amplitude to 0. It also stops any Effort
        // trend after recording its remaining time in PmusBeforeApnea.
        await _spontBreathControl.SetApnea(apnea).ConfigureAwait(false);

        if (apnea)
        {
            await _randomizationControl.SetRandom("(spont_breath)", "Effort", 0, null).ConfigureAwait(false);
            var trendingParam = _trendingControl.Trends.SingleOrDefault(trend => trend.Module == "(spont_breath)" && trend.Name == "Effort");
            if (trendingParam != null)
            {
                _spontBreathControl.PmusBeforeApnea.TrendEndTime = trendingParam.TrendTimeLeft.ToString();
                trendingParam.StopTrend();
            }
        }
        else
        {
            // Leaving apnea re-applies randomization and a linear trend from the current Effort
            // entry. Single throws if that list has no Effort entry or has more than one.
            var newPmus = _spontBreathControl.CurrentSpontBreath.SpontBreath.Single(param => param.Name == "Effort");

            if (newPmus.Randomized == true)
            {
                await _randomizationControl.SetRandom(newPmus.Module, newPmus.Name, newPmus.RandomAmplitude.Value, null).ConfigureAwait(false);
            }
            if (newPmus.Trending == true)
            {
                await _trendingControl.AddTrend(newPmus.Module, newPmus.Name, Convert.ToDouble(newPmus.TrendEndTime),
                    Convert.ToDouble(newPmus.TrendEndValue), (int)TrendType.LINEAR);
            }
        }

        await _helper.UpdateVr3ForClient();

        await _scenarioControl.StopConditionTimer().ConfigureAwait(false);
    }

    public async Task SetTrend(string module, string name, string time, string endValue, string trendType)
    {
        await _trendingControl.AddTrend(module, name, Convert.ToDouble(time),
            Convert.ToDouble(endValue), Convert.ToInt32(trendType)).ConfigureAwait(false);

        await _scenarioControl.StopConditionTimer().ConfigureAwait(false);
    }

    public void SetTimePerChange(string time)
    {
        // A value of 0 makes SetParam apply changes immediately instead of trending them. A null
        // string converts to 0, and non-numeric text throws FormatException.
        _helper.TimePerChange = Convert.ToInt32(time);
    }

    public bool GetManikinConnectedValue()
    {
        return _settingsControl.ManikinConnected;
    }

    // RandomizationControl

    public async Task UpdateRandomValues(string module, string name, string value)
    {
        // Unlike SetParam, these direct pass-throughs do not stop trends, refresh the client or
        // stop the condition timer.
        await _randomizationControl.UpdateRandomValues(module, name, value);
    }

    public async Task SetSpontBreathParam(string name, string value, bool cough = false)
    {
        await _spontBreathControl.SetParam(name, value, cough);
    }

    public async Task SetLungModelControlParam(string name, string value)
    {
        await _lungModelControl.SetParam(name, value);
    }

    public async Task SetSpontBreathApnea(bool apnea)
    {
        await _spontBreathControl.SetApnea(apnea);
    }

    public async Task AddTrend(string Module, string Name, double Time, double EndValue, int Type)
    {
        await _trendingControl.AddTrend(Module, Name, Time, EndValue, Type);
    }

    public List<TrendModel> GetTrends()
    {
        return _trendingControl.Trends;
    }

    public SpontBreathData GetCurrentSpontBreath()
    {
        return _spontBreathControl.CurrentSpontBreath;
    }

    public void UpdateTrendEndTime(string time)
    {
        // Overwrites the remaining-time value that SetApnea records when apnea begins.
        _spontBreathControl.PmusBeforeApnea.TrendEndTime = time;
    }

    /// <summary>
    /// Does nothing when no ASL handler was supplied; otherwise it forwards the nullable values
    /// unchanged.
    /// </summary>
    public async Task UpdateLungModel(float? R, float? C, float? E, float? RR)
    {
        if (_aslHandler != null)
            await _aslHandler.UpdateLungModel(R, C, E, RR);
    }
}

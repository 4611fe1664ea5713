/*
 * Holds the live set of spontaneous-breath parameters and pushes selected values into the
 * simulated lung model on ASLControl.localDevice. Parameters are found by their Name string, so
 * the names used here must match the entries in CurrentSpontBreath. SetParam and SetApnea share
 * the pre-apnea snapshot fields: zeroing Effort saves the effort values, and clearing apnea puts
 * them back. StoreSpontBreath and ReloadSpontBreath take and restore a per-parameter LastValue
 * snapshot. SetSpontBreathRandoms sets each parameter's random range around its BaseValue, clamped
 * to its Min and Max.
 */
using AltaLor.SDK.DataModels;
using static AltaLor.SDK.DataModels.SpontBreathData;

namespace AltaLor.SDK.FunctionClasses;

public class SpontBreathControl
{
    /// <summary>
    /// Deep copy of the Effort parameter taken when apnea is set; while it is null, clearing apnea
    /// builds a default with value "10".
    /// </summary>
    public SpontBreathParam PmusBeforeApnea;
    /// <summary>
    /// Expiratory counterpart of PmusBeforeApnea, with the same null fallback of "10".
    /// </summary>
    public SpontBreathParam PmusExpBeforeApnea;
    private SpontBreathData _storedSpontBreath;

    private SpontBreathData _currentSpontBreath;

    public SpontBreathData CurrentSpontBreath
    {
        get => _currentSpontBreath;
        set => _currentSpontBreath = value;
    }

    public SpontBreathData StoredSpontBreath
    {
        get => _storedSpontBreath;
        // The setter logs every assignment; the private field written by ASLControl_SimStarted
        // skips that log.
        set
        {
            Console.WriteLine("Store spont breath!");
            _storedSpontBreath = value;
        }
    }

    /// <summary>
    /// Raw effort strings captured when apnea is set. Both start at "0", so clearing apnea before
    /// any capture logs "0", and the expiratory value is written back as "0".
    /// </summary>
    string captureEffort = "0";
    string captureEffortExp = "0";

    /// <summary>
    /// Only the current set is created here; StoredSpontBreath stays null until it is assigned.
    /// </summary>
    public SpontBreathControl()
    {
        _currentSpontBreath = new SpontBreathData();
    }

    /// <summary>
    /// Replaces the stored set with a new, empty SpontBreathData.
    /// </summary>
    private void ASLControl_SimStarted(object? sender, EventArgs e)
    {
        _storedSpontBreath = new SpontBreathData();
    }

    /// <summary>
    /// Sets the same limits and steps on every parameter in the set, whatever its name. The match
    /// is exact and case-sensitive, and an unknown type changes nothing. The groups differ only in
    /// MaxPmus (50 for Adult, 30 otherwise), MaxRate and MaxVt. The steps and the minimums are the
    /// same for all.
    /// </summary>
    public void UpdateRangesAndRounding(string patientType)
    {
        switch (patientType)
        {
            case "Adult":
                foreach (var param in _currentSpontBreath.SpontBreath)
                {
                    param.MaxPmus = 50;
                    param.MinPmus = 0;
                    param.MaxRate = 55;
                    param.MinRate = 3;
                    param.MaxVt = 2000;
                    param.PmusStep = 0.5;
                    param.RateStep = 1;
                    param.VtStep = 1;
                    param.InspTimeStep = 0.1;
                }

                break;
            case "Adolescent":
                foreach (var param in _currentSpontBreath.SpontBreath)
                {
                    param.MaxPmus = 30;
                    param.MinPmus = 0;
                    param.MaxRate = 50;
                    param.MinRate = 3;
                    param.MaxVt = 2000;
                    param.PmusStep = 0.5;
                    param.RateStep = 1;
                    param.VtStep = 1;
                    param.InspTimeStep = 0.1;
                }

                break;
            case "Child":
                foreach (var param in _currentSpontBreath.SpontBreath)
                {
                    param.MaxPmus = 30;
                    param.MinPmus = 0;
                    param.MaxRate = 70;
                    param.MinRate = 3;
                    param.MaxVt = 700;
                    param.PmusStep = 0.5;
                    param.RateStep = 1;
                    param.VtStep = 1;
                    param.InspTimeStep = 0.1;
                }

                break;
            case "Infant":
                foreach (var param in _currentSpontBreath.SpontBreath)
                {
                    param.MaxPmus = 30;
                    param.MinPmus = 0;
                    param.MaxRate = 100;
                    param.MinRate = 3;
                    param.MaxVt = 300;
                    param.PmusStep = 0.5;
                    param.RateStep = 1;
                    param.VtStep = 1;
                    param.InspTimeStep = 0.1;
                }

                break;
            case "Neonatal":
                foreach (var param in _currentSpontBreath.SpontBreath)
                {
                    param.MaxPmus = 30;
                    param.MinPmus = 0;
                    param.MaxRate = 100;
                    param.MinRate = 3;
                    param.MaxVt = 150;
                    param.PmusStep = 0.5;
                    param.RateStep = 1;
                    param.VtStep = 1;
                    param.InspTimeStep = 0.1;
                }

                break;
        }
    }

    /// <summary>
    /// Single throws unless "Effort" and "Expiratory Muscle Pressure" each occur exactly once.
    /// Example: Effort "12" and expiratory "4". Setting apnea snapshots both, zeroes Value and
    /// BaseValue, and the model Effort becomes 0. Clearing it replaces both from the snapshots, so
    /// the model Effort is 12 again.
    /// </summary>
    public async Task SetApnea(bool apnea)
    {
        var currPmus = _currentSpontBreath.SpontBreath.Single(param => param.Name == "Effort");
        var currPmusEx = _currentSpontBreath.SpontBreath.Single(param => param.Name == "Expiratory Muscle Pressure");

        if (apnea)
        {
            Console.WriteLine("Apnea Set Captured - Effort " + currPmus.Value + "  //    Exp Effort " + currPmusEx.Value);

            PmusBeforeApnea = currPmus.DeepCopy();
            captureEffort = currPmus.Value;
            // BaseValue is zeroed as well as Value, so randomization centred on BaseValue stays at
            // zero during apnea.
            currPmus.BaseValue = "0";
            currPmus.Value = "0";

            PmusExpBeforeApnea = currPmusEx.DeepCopy();
            captureEffortExp = currPmusEx.Value;
            currPmusEx.BaseValue = "0";
            currPmusEx.Value = "0";
        }
        else
        {
            Console.WriteLine("Apnea Clear Captured - Effort " + captureEffort + "  //    Exp Effort " + captureEffortExp);

            if (PmusBeforeApnea == null)
            {
                PmusBeforeApnea = currPmus.DeepCopy();
                PmusBeforeApnea.BaseValue = PmusBeforeApnea.Value = "10";
            }
            if (PmusExpBeforeApnea == null)
            {
                PmusExpBeforeApnea = currPmusEx.DeepCopy();
                PmusExpBeforeApnea.BaseValue = PmusExpBeforeApnea.Value = "10";
            }
            // Replace copies the snapshot into the live parameter. The expiratory Value is then
            // set to the raw string captured at apnea time, so a defaulted snapshot still ends up
            // at the captured value rather than "10".
            currPmus.Replace(PmusBeforeApnea);
            currPmusEx.Replace(PmusExpBeforeApnea);
            currPmusEx.Value = captureEffortExp;

        }

        // float.Parse throws on a value that is not numeric. The model then gets Effort from the
        // restored or zeroed parameter.
        ASLControl.localDevice.CurrentModel.SimplifiedLungModel.Effort = float.Parse(currPmus.Value);
        ASLControl.localDevice.UpdateLungModel();
    }

    /// <summary>
    /// Errors are logged and swallowed. An unknown name gives FirstOrDefault null, and the
    /// NullReferenceException is caught here, so callers get no failure signal. The lung model is
    /// not updated here, and a non-zero Effort does not clear apnea.
    /// </summary>
    public async Task SetParam(string name, string value, bool cough = false)
    {
        try
        {
            // An Effort of exactly "0" is treated as apnea unless it comes from a cough. The
            // string must match "0" exactly, so "0.0" does not count. Apnea is set before the
            // value is written, so it saves the effort that clearing it restores.
            if (name == "Effort" && value == "0" && cough == false)
            {
                await SetApnea(true);
            }

            // Value and BaseValue are both set, so a later randomization centres on the new value.
            _currentSpontBreath.SpontBreath.FirstOrDefault(param => param.Name == name).Value = value;
            _currentSpontBreath.SpontBreath.FirstOrDefault(param => param.Name == name).BaseValue = value;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error setting spont breath param: " + e.ToString());
        }
    }

    /// <summary>
    /// Takes the snapshot that ReloadSpontBreath restores. Every parameter's current Value is
    /// copied into its LastValue.
    /// </summary>
    public void StoreSpontBreath()
    {
        foreach (var param in _currentSpontBreath.SpontBreath)
        {
            param.LastValue = param.Value;
        }
    }

    /// <summary>
    /// Parameters not excluded by the loop condition get their LastValue back in the loop. The four
    /// timing parameters are then restored by name through Single, which throws unless each of
    /// those names occurs exactly once.
    /// </summary>
    public void ReloadSpontBreath()
    {
        Console.WriteLine("RELOADING Spont Breath");
        foreach (var param in _currentSpontBreath.SpontBreath)
        {
            if (param.Name != "Neural I-Time" && param.Name != "Inspiratory Hold" && param.Name != "Passive E-Time" && param.VR3name != "Active E-Time")
            {
                param.Value = param.LastValue;
            }
        }
        _currentSpontBreath.SpontBreath.Single(param => param.Name == "Neural I-Time").Value =
            _currentSpontBreath.SpontBreath.Single(param => param.Name == "Neural I-Time").LastValue;
        _currentSpontBreath.SpontBreath.Single(param => param.Name == "Passive E-Time").Value =
            _currentSpontBreath.SpontBreath.Single(param => param.Name == "Passive E-Time").LastValue;
        _currentSpontBreath.SpontBreath.Single(param => param.Name == "Inspiratory Hold").Value =
            _currentSpontBreath.SpontBreath.Single(param => param.Name == "Inspiratory Hold").LastValue;
        _currentSpontBreath.SpontBreath.Single(param => param.Name == "Active E-Time").Value =
            _currentSpontBreath.SpontBreath.Single(param => param.Name == "Active E-Time").LastValue;
        Console.WriteLine("END RELOADING SPONT BREATH");
    }

    /// <summary>
    /// Reapplies each parameter's own saved amplitude and seed. A parameter whose RandomAmplitude
    /// is null is left untouched, because the callee does nothing for a null amplitude.
    /// </summary>
    public void ReloadSpontBreathRandoms()
    {
        foreach (var param in _currentSpontBreath.SpontBreath)
        {
            SetSpontBreathRandoms(param.Module, param.Name, param.RandomAmplitude, param.RandomSeed, param.BaseValue);
        }
    }

    /// <summary>
    /// Does nothing unless amplitude is non-null, module is exactly "(spont_breath)" and the name
    /// is found. A given seed overwrites the stored one before a branch is chosen.
    /// </summary>
    public void SetSpontBreathRandoms(string module, string name, double? amplitude, int? seed = null, string? baseVal = null)
    {
        if (amplitude != null)
        {
            if (module == "(spont_breath)")
            {
                var param = _currentSpontBreath.SpontBreath.SingleOrDefault(p => p.Name == name);
                if (param == null) return;

                if(seed != null) param.RandomSeed = (int)seed;
                // Amplitude 0 turns randomization off. Value is not reset to BaseValue, and the
                // current Value is still sent to the lung model below.
                if (amplitude == 0)
                {
                    param.Randomized = false;
                    param.RandomAmplitude = null;
                }
                else if (param.Randomized)
                {
                    param.Value = param.BaseValue;
                    param.RandomAmplitude = (double)amplitude;
                    // The range is BaseValue ± amplitude, clamped to Min and Max. Example: base
                    // 20, amplitude 5, Min 0, Max 50 gives 15 to 25. Base 2 with the same settings
                    // gives 0 to 7.
                    param.RandomMin = (double)(Convert.ToDouble(param.BaseValue) - amplitude < Convert.ToDouble(param.Min)
                        ? Convert.ToDouble(param.Min)
                        : Convert.ToDouble(param.BaseValue) - amplitude);
                    param.RandomMax = (double)(Convert.ToDouble(param.BaseValue) + amplitude > Convert.ToDouble(param.Max)
                        ? Convert.ToDouble(param.Max)
                        : Convert.ToDouble(param.BaseValue) + amplitude);
                }
                else if (param.RandomSeed != null)
                {
                    param.RandomNumGenerator = new Random((int)param.RandomSeed);
                    param.Value = param.BaseValue;
                    param.RandomAmplitude = (double)amplitude;
                    param.RandomMin = (double)(Convert.ToDouble(param.BaseValue) - amplitude < Convert.ToDouble(param.Min)
                        ? Convert.ToDouble(param.Min)
                        : Convert.ToDouble(param.BaseValue) - amplitude);
                    param.RandomMax = (double)(Convert.ToDouble(param.BaseValue) + amplitude > Convert.ToDouble(param.Max)
                        ? Convert.ToDouble(param.Max)
                        : Convert.ToDouble(param.BaseValue) + amplitude);
                    param.Randomized = true;
                }
                else
                {
                    // With no seed at all, the tick count seeds the generator and is also stored
                    // as RandomSeed, so later calls can rebuild the generator from the stored
                    // seed.
                    param.RandomNumGenerator = new Random(Environment.TickCount);
                    param.RandomSeed = Environment.TickCount;
                    param.RandomAmplitude = (double)amplitude;
                    param.Value = param.BaseValue;
                    param.RandomMin = (double)(Convert.ToDouble(param.BaseValue) - amplitude < Convert.ToDouble(param.Min)
                        ? Convert.ToDouble(param.Min)
                        : Convert.ToDouble(param.BaseValue) - amplitude);
                    param.RandomMax = (double)(Convert.ToDouble(param.BaseValue) + amplitude > Convert.ToDouble(param.Max)
                        ? Convert.ToDouble(param.Max)
                        : Convert.ToDouble(param.BaseValue) + amplitude);
                    param.Randomized = true;
                }
                // Only the four names mapped in UpdateLungModel reach the device; other parameters
                // change only in this set.
                UpdateLungModel(param.Name, param.Value);
            }
        }
    }

    /// <summary>
    /// Maps a parameter name to a lung-model field and applies it right away. "Trachea" sets
    /// ResistanceIn. Any other name is ignored, and a value that is not numeric makes float.Parse
    /// throw.
    /// </summary>
    public void UpdateLungModel(string name, string value)
    {
        switch (name)
        {
            case "Trachea":
                ASLControl.localDevice.CurrentModel.SimplifiedLungModel.ResistanceIn = float.Parse(value);
                ASLControl.localDevice.UpdateLungModel();
                break;
            case "Compliance":
                ASLControl.localDevice.CurrentModel.SimplifiedLungModel.Compliance = float.Parse(value);
                ASLControl.localDevice.UpdateLungModel();
                break;
            case "Effort":
                ASLControl.localDevice.CurrentModel.SimplifiedLungModel.Effort = float.Parse(value);
                ASLControl.localDevice.UpdateLungModel();
                break;
            case "Respiratory Rate":
                ASLControl.localDevice.CurrentModel.SimplifiedLungModel.RespiratoryRate = float.Parse(value);
                ASLControl.localDevice.UpdateLungModel();
                break;
        }
    }
}

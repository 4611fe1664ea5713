/*
 * Keeps one lung model parameter list in `_currentLungModel`, which every method here reads or
 * changes in place. It sets per-patient limits and step sizes, trachea resistance offsets, random
 * modulation bounds, and saved values on that list. Values are looked up by parameter name, and
 * `SetLungModelRandoms` hands its result to `UpdateLungModel`, which parses it and writes it into
 * the shared device model behind `ASLControl.localDevice`. `SetParam` changes both the live and
 * base value and raises an event for the two boolean switches. `StoreLungModel` must run before
 * `ReloadLungModel`, because the reload copies back whatever `LastValue` holds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AltaLor.SDK.DataModels;
using ASLFileHandler;
using System.ComponentModel.Design;
using AltaLor.SDK.Models;
using Newtonsoft.Json;
using System.Text.Json;

namespace AltaLor.SDK.FunctionClasses
{
    public class LungModelControl
    {
        
        /// <summary>
        /// Created empty in the constructor and replaced through `CurrentLungModel`, so a caller
        /// that swaps it changes what every method below works on.
        /// </summary>
        private LungModelData _currentLungModel;
        /// <summary>
        /// Only read in `UpdateResOffsets` for its `ManikinConnected` flag.
        /// </summary>
        private SettingsControl _settingsControl;

        /// <summary>
        /// Numbered from 1, so `default(PatientType)` is 0 and matches no named member; the string
        /// switches below use the same names as these members.
        /// </summary>
        public enum PatientType
        {
            Adult = 1,
            Adolescent = 2,
            Child = 3,
            Infant = 4,
            Neonatal = 5
        }

        public LungModelData CurrentLungModel 
        { 
            get
            {
                return _currentLungModel;   
            }
            set
            { 
                _currentLungModel = value;
            }
        }

        public event EventHandler<bool> InEqOutChanged;

        public event EventHandler<bool> OneCompChanged;

        public LungModelControl(SettingsControl settingsControl)
        { 
            _currentLungModel = new LungModelData();
            _settingsControl = settingsControl; 
        }

        /// <summary>
        /// Sets the same limits and steps on every parameter, not only on resistances or
        /// compliances. A string matching no case, including null or a different casing, leaves the
        /// model untouched.
        /// </summary>
        public void UpdateRangesAndRounding(string patientType)
        {
            switch (patientType)
            {
                case "Adult":
                    // The Adult case leaves `TrachResOffs` as it was, while the other four cases
                    // reset it to 0.
                    foreach (var item in _currentLungModel.LungModel)
                    {
                        item.MaxResistance = 90;
                        item.TrachMinRes = 3;
                        item.MaxCompliance = 150;
                        item.MinCompliance = 1;

                        item.ResistanceStep = 1.0;
                        item.ComplianceStep = 1.0;
                    }
                    break;
                case "Adolescent":
                    foreach (var item in _currentLungModel.LungModel)
                    {
                        item.MaxResistance = 150;
                        item.TrachMinRes = 3;
                        item.MaxCompliance = 100;
                        item.MinCompliance = 1;

                        item.ResistanceStep = 1.0;
                        item.ComplianceStep = 1.0;
                        item.TrachResOffs = 0;
                    }
                    break;
                case "Child":
                    foreach (var item in _currentLungModel.LungModel)
                    {
                        item.MaxResistance = 150;
                        item.TrachMinRes = 3;
                        item.MaxCompliance = 75;
                        item.MinCompliance = 1;

                        item.ResistanceStep = 1.0;
                        item.ComplianceStep = 1.0;
                        item.TrachResOffs = 0;
                    }

                    break;
                case "Infant":
                    foreach (var item in _currentLungModel.LungModel)
                    {
                        // Infant and Neonatal allow higher resistance, a lower minimum compliance
                        // of 0.5 and a finer compliance step of 0.1; Neonatal differs from Infant
                        // only in its maximum compliance of 6 instead of 20.
                        item.MaxResistance = 400;
                        item.TrachMinRes = 10;
                        item.MaxCompliance = 20;
                        item.MinCompliance = 0.5;

                        item.ResistanceStep = 1;
                        item.ComplianceStep = 0.1;
                        item.TrachResOffs = 0;
                    }

                    break;
                case "Neonatal":
                    foreach (var item in _currentLungModel.LungModel)
                    {
                        item.MaxResistance = 400;
                        item.TrachMinRes = 10;
                        item.MaxCompliance = 6;
                        item.MinCompliance = 0.5;

                        item.ResistanceStep = 1;
                        item.ComplianceStep = 0.1;
                        item.TrachResOffs = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the same offset to the three trachea entries. `Single` throws
        /// `InvalidOperationException` if any of those names is missing or appears twice.
        /// </summary>
        public void UpdateResOffsets(bool validated, string patientType)
        {
			
			bool builtInRespi = true;
            if (builtInRespi == false && validated == true && patientType == "Adult" && _settingsControl.ManikinConnected == true)
            {
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea").TrachResOffs = 7;
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea insp.").TrachResOffs = 7;
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea exp.").TrachResOffs = 7;
            }
            else
            {
                // In this branch all three trachea offsets go back to 0.
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea").TrachResOffs = 0;
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea insp.").TrachResOffs = 0;
                _currentLungModel.LungModel
                    .Single(param => param.Name == "Trachea exp.").TrachResOffs = 0;
            }
        }

        /// <summary>
        /// Returns the same `firstCondition` object it was given. If `lungModel` is null, has no
        /// parameter list, or has an empty one, the existing parameters stay as they are.
        /// </summary>
        public PatientConditions SetLungModelParameters(LungModel lungModel, PatientConditions firstCondition)
        {
            if(lungModel is not null)
            {
                if (lungModel.LungModelParameters is not null)
                {
                    if (lungModel.LungModelParameters.Any())
                    {
                        // `ToList` makes a new list holding the same parameter objects, so later
                        // changes to those objects show through both models.
                        firstCondition.LungModel.LungModelParameters = lungModel.LungModelParameters.ToList();
                    }
                }
            }   
            return firstCondition;
        }

        /// <summary>
        /// Runs synchronously, because the body has no await. If `name` is not found,
        /// `FirstOrDefault` returns null and the resulting exception is caught and written to the
        /// console.
        /// </summary>
        public async Task SetParam(string name, string value)
        {
            try
            {
                _currentLungModel.LungModel.FirstOrDefault(param => param.Name == name).Value = value;
                // `BaseValue` is updated too, so a later random reset or `ReloadLungModelRandoms`
                // centres on the new value.
                _currentLungModel.LungModel.FirstOrDefault(param => param.Name == name).BaseValue = value;

                if (name == "In Equals Out")
                {
                    // `Convert.ToBoolean` accepts "True" or "False" in any letter case. Any other
                    // text throws `FormatException`, which is caught below. The event sender is
                    // always null.
                    InEqOutChanged?.Invoke(null, Convert.ToBoolean(value));
                }
                else if (name == "One Compartment")
                {
                    OneCompChanged?.Invoke(null, Convert.ToBoolean(value));
                }
            }             
            catch (Exception e)
            {
                Console.WriteLine("Error setting lung model param: " + e.ToString());
            }
        }

        //Stores last lung model values when starting non looping simulation
        public void StoreLungModel()
        {
            foreach (var item in _currentLungModel.LungModel)
            {
                item.LastValue = item.Value;
            }   
        }
        //Sets lung model to last stored values after non looping simulation
        public void ReloadLungModel()
        {
            Console.WriteLine("RELOADING Lung Model");
            foreach (var item in _currentLungModel.LungModel)
            {                                                
                // Only `Value` is restored; `BaseValue` and the random settings stay as they are.
                item.Value = item.LastValue;                
            }
            Console.WriteLine("END RELOADING LUNG MODEL");
        }
        //Used to reset random modulations when starting non looped simulation
        public void ReloadLungModelRandoms()
        {
            // Reapplies each item's own amplitude, seed and base value. Items with a null
            // amplitude or a module other than "(lung_model)" are skipped inside
            // `SetLungModelRandoms`.
            foreach (var item in _currentLungModel.LungModel)
            {
                SetLungModelRandoms(item.Module, item.Name, item.RandomAmplitude, item.RandomSeed, item.BaseValue);
            }
        }

        /// <summary>
        /// A null amplitude or another module does nothing. An amplitude of 0 switches
        /// randomization off. Any other amplitude recentres `Value` on `BaseValue` and sets clamped
        /// bounds. In every handled case the resulting `Value` is sent to `UpdateLungModel`.
        /// </summary>
        public void SetLungModelRandoms(string module, string name, double? amplitude, int? seed = null, string baseVal = null)
        {
            if (amplitude.HasValue) 
            {
                                
                if (module == "(lung_model)") 
                {                    
                    var item = _currentLungModel.LungModel.SingleOrDefault(param => param.Name == name);
                    if (item is null)
                        return;
                    // A seed passed in is stored before the branches below, so the seeded branch
                    // can pick it up when the item is not yet randomized.
                    if (seed.HasValue)
                        item.RandomSeed = seed.Value;
                                        
                    if (baseVal is not null)
                        item.BaseValue = baseVal;

                    if (amplitude == 0.0)
                    {
                        // `Value` is not reset here, so the last modulated value is what gets
                        // pushed to the device.
                        item.Randomized = false;
                        item.RandomAmplitude = null;
                    }
                    else
                    {
                        // An item that is already randomized keeps its existing generator, so its
                        // random sequence continues instead of restarting.
                        if (item.Randomized)
                        {
                            item.Value = item.BaseValue;
                            item.RandomAmplitude = amplitude;
                            // Clamps to the parameter range. For example, BaseValue "20",
                            // amplitude 5, Min "1" and Max "150" give 15..25. BaseValue "3" with
                            // amplitude 5 gives a RandomMin of 1 instead of -2.
                            item.RandomMin = ((Convert.ToDouble(item.BaseValue) - amplitude < Convert.ToDouble(item.Min)) ? Convert.ToDouble(item.Min) : Convert.ToDouble(item.BaseValue) - amplitude).Value;
                            item.RandomMax = ((Convert.ToDouble(item.BaseValue) + amplitude > Convert.ToDouble(item.Max)) ? Convert.ToDouble(item.Max) : Convert.ToDouble(item.BaseValue) + amplitude).Value;
                        }
                        else if (item.RandomSeed is not null)
                        {
                            // Seeding from the stored seed makes the sequence repeat the same way
                            // on each restart.
                            item.RandomNumGenerator = new Random((int)item.RandomSeed);
                            item.Value = item.BaseValue;
                            item.RandomAmplitude = amplitude;
                            item.RandomMin = ((Convert.ToDouble(item.BaseValue) - amplitude < Convert.ToDouble(item.Min)) ? Convert.ToDouble(item.Min) : Convert.ToDouble(item.BaseValue) - amplitude).Value;
                            item.RandomMax = ((Convert.ToDouble(item.BaseValue) + amplitude > Convert.ToDouble(item.Max)) ? Convert.ToDouble(item.Max) : Convert.ToDouble(item.BaseValue) + amplitude).Value;
                            item.Randomized = true;
                        }
                        else
                        {
                            // With no seed given, one is taken from the tick count and stored, so
                            // later resets can use it.
                            item.RandomNumGenerator = new Random(Environment.TickCount);
                            item.RandomSeed = Environment.TickCount;
                            item.RandomAmplitude = amplitude;
                            item.Value = item.BaseValue;
                            item.RandomMin = ((Convert.ToDouble(item.BaseValue) - amplitude < Convert.ToDouble(item.Min)) ? Convert.ToDouble(item.Min) : Convert.ToDouble(item.BaseValue) - amplitude).Value;
                            item.RandomMax = ((Convert.ToDouble(item.BaseValue) + amplitude > Convert.ToDouble(item.Max)) ? Convert.ToDouble(item.Max) : Convert.ToDouble(item.BaseValue) + amplitude).Value;
                            item.Randomized = true;
                        }
                    }
                                        
                    UpdateLungModel(item.Name, item.Value);                    
                }   
            }
        }
       
        /// <summary>
        /// A null patient type counts as Adult. `Single` throws if any trachea name is missing or
        /// duplicated.
        /// </summary>
        public void SetResistanceOffset(string? patientType, bool connected)
        {
			bool builtInRespi = true;
			patientType ??= "Adult";
            if (builtInRespi == false && connected == true && patientType == "Adult")
            {
                var trachVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea").Value;
                var trachInspVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea insp.").Value;
                var trachExpVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea exp.").Value;

                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea").TrachResOffs = 7;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea insp.").TrachResOffs = 7;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea exp.").TrachResOffs = 7;

                _currentLungModel.LungModel
                .Single(param => param.Name == "Trachea insp.").Value = trachInspVal;
                _currentLungModel.LungModel
                .Single(param => param.Name == "Trachea exp.").Value = trachExpVal;


            }
            else if (connected == false && patientType == "Adult") 
            {

                var trachVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea").Value;
                var trachInspVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea insp.").Value;
                var trachExpVal = _currentLungModel.LungModel
                                .Single(param => param.Name == "Trachea exp.").Value;

                _currentLungModel.LungModel.Single(param => param.Name == "Trachea").TrachResOffs = 0;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea insp.").TrachResOffs = 0;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea exp.").TrachResOffs = 0;
                _currentLungModel.LungModel
                .Single(param => param.Name == "Trachea insp.").Value = trachInspVal.ToString();
                _currentLungModel.LungModel
                .Single(param => param.Name == "Trachea exp.").Value = trachExpVal.ToString();

            }
            else
            {
                // Every other combination only clears the three offsets and leaves the values
                // untouched.
                _currentLungModel.LungModel.Single(param => param.Name == "Trachea").TrachResOffs = 0;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea insp.").TrachResOffs = 0;
                _currentLungModel.LungModel
                            .Single(param => param.Name == "Trachea exp.").TrachResOffs = 0;
            }
        }
        //Updates value in respiPro
        public void UpdateLungModel(string name, string value)
        {
            switch (name)
            {

                case "Trachea":
                    // The lung model's "Trachea" value is sent to the device as its inspiratory
                    // resistance.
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
}

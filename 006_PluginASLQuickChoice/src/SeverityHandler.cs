/*
 * Drives simulator variables for a chosen patient state through a ParameterHandler, writing every
 * value as an invariant-culture string. SetNormValues(Dictionary) stores the normal values, and
 * SetAffectedParameters stores the state's parameters and subscribes to them. SetSeverity then
 * maps a percentage onto each parameter's mild, moderate and severe values, while
 * SetNormValues(list) writes normal values back. Independently, the last nonzero inspiratory and
 * expiratory efforts are tracked from change events and from SetSeverity writes, so ToggleEffort
 * can zero them for a passive patient and later restore them. In both write loops, an exception on
 * one parameter skips only that parameter.
 */
using ASLFileHandler;
using DiseaseStateDB;
using PipeConnector.ClientDataHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ToggleSwitch;
using static System.Convert;
using static System.Math;


namespace Plugin_ASLQuickChoice
{
    public class SeverityHandler
    {
        private ParameterHandler parameter_handler;
        /// <summary>
        /// Current parameter list, replaced by SetAffectedParameters and by SetNormValues(list) and
        /// iterated by SetSeverity; it starts empty, so SetSeverity called before either of them
        /// writes nothing in its loop.
        /// </summary>
        private ObservableCollection<AffectedParameters> parameters = new ObservableCollection<AffectedParameters>();
        /// <summary>
        /// Normal values by module and variable name, as text parsed with the invariant culture; it
        /// is null until SetNormValues(Dictionary) runs, and the lookups on it inside the loops are
        /// then caught, skipping the parameter.
        /// </summary>
        private Dictionary<string, ModuleData> config;
        /// <summary>
        /// Last nonzero effort texts, kept so ToggleEffort can put them back after writing zeros;
        /// activeEffort is only set in the constructor and the update points below.
        /// </summary>
        private string activeExpEffort = "0";
        private string activeEffort;

        public SeverityHandler(ParameterHandler ParameterHandler)
        {

            parameter_handler = ParameterHandler;

            // subscription

            parameter_handler.Subscribe("(spont_breath)", new[] { "spont_insp_pressure", "spont_exp_pressure", "breathing_rate" }, true);

            // These lookups rely on the Subscribe call above having added the (spont_breath)
            // entries; the starting values may themselves be "0".
            activeEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
            activeExpEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;

            parameter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].ValueChanged += SeverityHandler_ValueChanged;
            // Both pressures share one handler, which rereads both values whichever one changed.
            parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].ValueChanged += SeverityHandler_ValueChangedEffort;
            parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].ValueChanged += SeverityHandler_ValueChangedEffort;
           
        }

        /// <summary>
        /// Keeps the stored efforts in step with changes made elsewhere, so a later restore uses
        /// the most recent nonzero pair rather than the one from construction.
        /// </summary>
        private void SeverityHandler_ValueChangedEffort(object sender, EventArgs e)
        {
            var effort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
            var expeffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;

            // Zeros are not stored, so the zeros written by ToggleEffort or a silent SetSeverity
            // leave the saved efforts in place; the test compares text, so only exactly "0" counts
            // as zero.
            if (effort != "0")
            {
                activeEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
            }

            if (expeffort != "0")
            {
                activeExpEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;
            }
            GlobalLogger.Log("QC Effort", $"New Effort {activeEffort}, {activeExpEffort}");



        }

        private void SeverityHandler_ValueChanged(object sender, EventArgs e)
        {
            var _var = (VariableData)sender;
            int value = 0;
            var parsed = int.TryParse(_var.Value, out value);
        }

        /// <summary>
        /// Replaces the list SetSeverity works on and makes sure the handler holds every module
        /// variable it names.
        /// </summary>
        public void SetAffectedParameters(ObservableCollection<AffectedParameters> Parameters)
        {
            //Sets parameters related to the chosen patient state

            parameters = Parameters;

            string moduleName;
            string varName;

            var dict = new System.Collections.Generic.Dictionary<string, List<string>>();


            foreach (var ap in parameters)
            {
                moduleName = ap.Variables.Modules.Name;
                varName = ap.Variables.Name;

                if (!dict.ContainsKey(moduleName))
                {
                    dict.Add(moduleName, new List<string>());
                }

                dict[moduleName].Add(varName);


                // subscribe to what we are adding
                if (parameter_handler.Modules.ContainsKey(moduleName))
                {
                    // A variable the handler already holds, from the constructor or an earlier
                    // list entry with the same module and name, is not subscribed again; an
                    // unknown module is subscribed for just this variable.
                    if (!parameter_handler.Modules[moduleName].Variables.ContainsKey(varName))
                    {
                        // Subscribe to what we have not already subscribed to
                        parameter_handler.Subscribe(moduleName, new[] { varName }, true);
                    }
                }
                else
                {
                    // subscribe to what we have not already subscribed to
                    parameter_handler.Subscribe(moduleName, new[] { varName }, true);
                }
            }
        }

        /// <summary>
        /// Writes each parameter back to a normal value: normally the config value, but when mild,
        /// moderate and severe are all equal, that shared value instead. With PassivePatient set,
        /// both spontaneous pressures are written as 0.
        /// </summary>
        public void SetNormValues(ObservableCollection<AffectedParameters> Parameters, bool PassivePatient)
        {
            parameters = Parameters;

            // Set returns the parameters to normal state

            double value;


            foreach (var affectedParameter in parameters)
            {
                value = 0;

                // Any exception here, such as a missing key or config text that does not parse as
                // a number, skips only this parameter and the loop goes on.
                try
                {
                    // Define effect on booleans (0 = lowest (leftmost) value, 1 = highest (rightmost) value)
                    if (affectedParameter.Variables.Name == ("in_equal_out_parameters") || affectedParameter.Variables.Name == ("one_compartment"))
                    {
                        

                        // For the two boolean variables, a severe value of 0 writes "false" and 1
                        // writes "true"; any other number leaves the variable unchanged.
                        if (affectedParameter.SevereValue == 0 || affectedParameter.SevereValue == 0)
                        {
                            parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = "false";
                        }

                        else if (affectedParameter.SevereValue == 1 || affectedParameter.SevereValue == 1)
                        {
                            parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = "true";
                        }
                    }
                    // Define effect on other than booleans - normalize the values between severe, moderate and mild
                    else
                    {
                        // The equality holds only when all three are set and equal, because a null
                        // mild or moderate value never equals a number; for example 5, 5 and 5
                        // writes 5, and otherwise the config value is used.
                        if (affectedParameter.MildValue == affectedParameter.ModerateValue && affectedParameter.ModerateValue == affectedParameter.SevereValue)
                            value = affectedParameter.SevereValue;
                        else
                            value = ToDouble(config[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value, CultureInfo.InvariantCulture);

                        // Outside (lung_model) values are rounded to whole numbers by Math.Round,
                        // which rounds halves to even, so 2.5 becomes 2; lung model values keep
                        // their fractions.
                        if (affectedParameter.Variables.Modules.Name != "(lung_model)")
                        {
                            value = Round(value);
                        }


                        // The zero is applied after rounding, so it replaces whatever value was
                        // computed.
                        if (affectedParameter.Variables.Name == ("spont_insp_pressure") || affectedParameter.Variables.Name == ("spont_exp_pressure"))
                        {
                            if (PassivePatient)
                            {
                                value = 0;

                            }
                        }


                        // Invariant culture keeps a dot as the decimal separator, matching the
                        // invariant parsing of config values.
                        parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = value.ToString(CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    // parameter not found
                }
            }

            // Runs once after the loop, also when some parameters were skipped by the catch.
            parameter_handler.EndSet();
        }

        /// <summary>
        /// Must run before SetSeverity or SetNormValues(list), since both read normal values from
        /// config.
        /// </summary>
        public void SetNormValues(Dictionary<string, ModuleData> Config)
        {
            //Stores the normal values for the states chosen
            config = Config;
        }

        /// <summary>
        /// Returns the normal value text, or logs the exception and returns null when config is
        /// unset or the module or variable is missing.
        /// </summary>
        public string GetNormValue(string Module, string Variable)
        {

            string returnValue = null;

            try
            {
                returnValue = config[Module].Variables[Variable].Value;
            }

            catch (Exception e)
            {
                GlobalLogger.Log("ERROR GNV", $"Error is {e.Message}\n{e.StackTrace}");
            }



            return returnValue;
        }

        /// <summary>
        /// Reads the switch state from obj, which must be a HorizontalToggleSwitch. Checked zeros
        /// both spontaneous pressures after saving any nonzero current values; unchecked restores
        /// the saved pair. Example: 15 and 5 become 0 and 0, then 15 and 5 again.
        /// </summary>
        public void ToggleEffort(double percentage, object obj, string appliedState)
        {
            var toggle = (obj as HorizontalToggleSwitch).IsChecked;

            parameter_handler.BeginSet();
            Console.WriteLine($"Apnea Toggle Handler - Passive is {toggle}");
            // Saving happens before the zero is written, so the value being replaced is what gets
            // restored later.
            if (toggle)
            {
                var effort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
                if (effort != "0")
                {
                    activeEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
                }
                parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value = "0";

                var expeffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;
                if (expeffort != "0")
                {
                    activeExpEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;
                }
                parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value = "0";
                Console.WriteLine($"Apnea Set - Effort is {activeEffort} and {activeExpEffort}");
            }
            else
            {
                var effort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
                // If the inspiratory pressure is already nonzero, nothing is written, so a nonzero
                // value set elsewhere in the meantime is kept.
                if (effort == "0")
                {
                    Console.WriteLine($"Apnea Cleared - Effort is {activeEffort} and {activeExpEffort}");
                    parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value = activeEffort;
                    parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value = activeExpEffort;
                }
            }


            parameter_handler.EndSet();
        }

        /// <summary>
        /// Percentage runs 0-100 and works on the parameters from the last SetAffectedParameters or
        /// SetNormValues call. silent marks a passive patient, whose efforts are written as zero.
        /// </summary>
        public void SetSeverity(double percentage, bool silent = false)
        {
            // All writes of this call sit between one BeginSet and one EndSet, rather than a pair
            // per parameter.
            parameter_handler.BeginSet();
            //Sets the parameters to the new severity percentage (0-100)
            double normValue;
            double value;
            double newNorm;
            

            // Nothing clamps percentage, so values outside 0-100 extend each line beyond its end
            // values.
            foreach (var affectedParameter in parameters)
            {
                // normValue is read first, so a parameter missing from config throws and is
                // skipped even in branches that do not use it.
                newNorm = 0;

                try
                {
                    // Define effect on booleans (0 = lowest (leftmost) value, 1 = highest (rightmost) value)
                    if (affectedParameter.Variables.Name == ("in_equal_out_parameters") || affectedParameter.Variables.Name == ("one_compartment"))
                    {                       

                        if (affectedParameter.SevereValue == 0 || affectedParameter.SevereValue == 0)
                        {
                            parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = "false";
                        }

                        else if (affectedParameter.SevereValue == 1 || affectedParameter.SevereValue == 1)
                        {
                            parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = "true";
                        }
                    }
                    // Define effect on other than booleans - normalize the values between severe, moderate and mild states
                    else
                    {
                        normValue = ToDouble(config[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value, CultureInfo.InvariantCulture);
                        // With only a severe value, the range starts one third of the way from
                        // normal to severe. Example: normal 10 and severe 40 give a start of
                        // 19.999; after rounding, 0 percent gives 20, 50 percent 30 and 100
                        // percent 40.
                        if (affectedParameter.ModerateValue == null && affectedParameter.MildValue == null)
                        {
                            // It's just one value - range between normvalue and the severe value
                            value = (affectedParameter.SevereValue - normValue) * 0.3333 + normValue;
                            // and from another to the chosen value (0-99)
                            newNorm = (affectedParameter.SevereValue - value) * (percentage / 100) + value;
                        }
                        else
                        {
                                // With moderate but no mild value, the midpoint of normal and
                                // moderate stands in for mild. Example: normal 10, moderate 20,
                                // severe 40 gives a midpoint of 15; 25 percent gives 17.5, rounded
                                // to 18.
                                if (affectedParameter.MildValue == null)
                                {
                                    // There is norm and moderate meaning mild state is missing
                                    value = (((double)affectedParameter.ModerateValue - normValue) / 2) + normValue;


                                    // Both halves meet at exactly the moderate value at 50
                                    // percent, so the mapping has no jump there.
                                    if (percentage <= 50)
                                    {
                                        // Range between norm and moderate
                                        newNorm = (((double)affectedParameter.ModerateValue - value) * (percentage / 50)) + value;
                                    }
                                    else
                                    {
                                        // Second half from moderate to severe; with moderate 20
                                        // and severe 40, 75 percent gives 30.
                                        newNorm = ((affectedParameter.SevereValue - (double)affectedParameter.ModerateValue) * ((percentage - 50) / 50)) + (double)affectedParameter.ModerateValue;

                                    }

                                }
                                else if (affectedParameter.ModerateValue == null)
                                {
                                    // Just one option and it is a value Mild value                            
                                    newNorm = ((affectedParameter.SevereValue - (double)affectedParameter.MildValue) * (percentage / 100)) + (double)affectedParameter.MildValue;
       
                                }
                                else
                                {
                                    // Reached when both mild and moderate are set, and the normal
                                    // value is not used, so 0 percent gives mild: for mild 12,
                                    // moderate 20 and severe 40, 25 percent gives 16. With mild
                                    // alone, the branch above runs one line over 0-100, so mild 12
                                    // and severe 40 at 50 percent gives 26.
                                    if (percentage <= 50)
                                    {
                                        // Range between mild and moderate
                                        newNorm = ((((double)affectedParameter.ModerateValue - (double)affectedParameter.MildValue) * (percentage / 50)) + (double)affectedParameter.MildValue);
                                    }
                                    else
                                    {
                                        // Range between moderate and severe
                                        newNorm = (((affectedParameter.SevereValue - (double)affectedParameter.ModerateValue) * ((percentage - 50) / 50)) + (double)affectedParameter.ModerateValue);

                                    }
                                }
                            
                        }

                        // The same rounding as in SetNormValues: whole numbers with halves to
                        // even, except in (lung_model).
                        if (affectedParameter.Variables.Modules.Name != "(lung_model)")
                        {
                            newNorm = Round(newNorm);
                        }

                        // In silent mode both spontaneous pressures are written as 0, and the
                        // read-back below then leaves the saved efforts unchanged.
                        if (affectedParameter.Variables.Name == ("spont_insp_pressure") || affectedParameter.Variables.Name == ("spont_exp_pressure"))
                        {
                            if (silent)
                            {
                                newNorm = 0;

                            }
                        }

                        // Invariant culture keeps the dot separator that the config parsing
                        // expects.
                        parameter_handler.Modules[affectedParameter.Variables.Modules.Name].Variables[affectedParameter.Variables.Name].Value = newNorm.ToString(CultureInfo.InvariantCulture);

                    }
                }
                catch
                {
                    // parameter not found

                }
            }

            parameter_handler.EndSet();

            // Store the efforts just written so that a later passive toggle can restore them; a
            // zero read back in passive mode is not stored.
            var writtenEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value;
            if (writtenEffort != "0")
                activeEffort = writtenEffort;
            var writtenExpEffort = parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].Value;
            if (writtenExpEffort != "0")
                activeExpEffort = writtenExpEffort;

        }
    }
}

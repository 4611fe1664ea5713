/*
 * Backs a dialog that edits one disease state's severity values, or a copy of it. Each of the
 * mild, moderate and severe commands diffs the simulator's current configuration against the
 * patient type's normal configuration. It then lists the differing values for confirmation and
 * writes them into the matching column of the state's AffectedParameters. Save asks once more,
 * sets ToSave and, for a copy, adds it to its patient type; Cancel only closes. VariableID lookups
 * run in a short-lived context of their own, while the edits land on the state object held here.
 */
using DiseaseStateDB;
using ModelTransferUtility.Model;
using PipeConnector.ClientDataHandler;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Plugin_ASLQuickChoice
{
    class StateEditViewModel
    {

        private ConfigHandler config;
        private States _diseaseState;
        private bool _toSave;
        /// <summary>
        /// True when editing a copy, which joins its patient type's States only on a confirmed
        /// save.
        /// </summary>
        private bool _duplicate;
        private SeverityHandler severity;

        public event EventHandler Close;

        private void OnClose(EventArgs e)
        {
            if (Close != null)
                Close(this, e);
        }

        public ICommand CancelCommand { get; internal set; }
        public ICommand SaveCommand { get; internal set; }
        public ICommand MildCommand { get; internal set; }
        public ICommand ModerateCommand { get; internal set; }
        public ICommand SevereCommand { get; internal set; }
        public States DiseaseState { get { return _diseaseState; } }
        public bool ToSave { get { return _toSave; } }
        public StateEditViewModel(States DiseaseState, ConfigHandler Config, SeverityHandler Severity, bool Duplicate = false)
        {
            _diseaseState = DiseaseState;
            _duplicate = Duplicate;
            if (Duplicate)
            {
                // A custom copy with the state's mild, moderate and severe values (011's deep copy)
                // in the same patient type, which it joins only when saved.
                _diseaseState = new StateModel(DiseaseState).ConvertToDbState();
                // Marks the copy as custom, so SaveCustomViewModel treats it as overwritable
                // rather than as a default.
                _diseaseState.Immutable = 0;
                // SaveExecute and ExecuteParameterSet both reach the patient type through this
                // reference, to add the copy and to read NormalVR3.
                _diseaseState.PatientTypes = DiseaseState.PatientTypes;
            }
            config = Config;
            severity = Severity;
            CreateCancelCommand();
            CreateSaveCommand();
            CreateMildCommand();
            CreateModerateCommand();
            CreateSevereCommand();
        }

        private void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand((o) => {
                CancelExecute();
            });
        }
        public void CancelExecute()
        {
            OnClose(EventArgs.Empty);
        }
        private void CreateSaveCommand()
        {
            SaveCommand = new RelayCommand((o) =>
            {
                SaveExecute();
            });        }
        public void SaveExecute()
        {
            // Answering No leaves ToSave unchanged but still closes, so the dialog ends without
            // saving.
            if (MessageBox.Show("Do you want to save changes?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes) _toSave = true;
            // This is the only place a copy joins its patient type; cancelling leaves it detached.
            if (_toSave && _duplicate) _diseaseState.PatientTypes.States.Add(_diseaseState);
            OnClose(EventArgs.Empty);
        }

        private void CreateMildCommand()
        {
            MildCommand = new RelayCommand((o) =>
            {
                ExecuteParameterSet((byte)severityEnum.MILD);
            });
        }

        private void CreateModerateCommand()
        {
            ModerateCommand = new RelayCommand((o) =>
            {
                ExecuteParameterSet((byte)severityEnum.MODERATE);
            });
        }

        private void CreateSevereCommand()
        {
            SevereCommand = new RelayCommand((o) =>
            {
                ExecuteParameterSet((byte)severityEnum.SEVERE);
            });
        }

        /// <summary>
        /// SeverityID selects which column SetAffectedParameter writes; nothing is written unless
        /// the user answers Yes.
        /// </summary>
        public void ExecuteParameterSet(byte SeverityID)
        {
            // Only variables whose current value differs from the patient type's normal
            // configuration come back, grouped by module name. The indexer on the next line
            // requires a "(lung_model)" module in that result and throws KeyNotFoundException
            // without one.
            Dictionary<string, ModuleData> affected_parameters = config.DiffAgainst(_diseaseState.PatientTypes.NormalVR3);
            // Special case because its servovalves means severe respiratory distress and we do not wish to have that anymore
            affected_parameters["(lung_model)"].Variables.Remove("use_inductance_flag");

            System.IO.StringWriter strWriter = new System.IO.StringWriter();
            strWriter.WriteLine("Affected parameters are:\n");
            foreach (KeyValuePair<string, ModuleData> module in affected_parameters)
            {
                foreach(KeyValuePair<string, VariableData> variable in module.Value.Variables)
                {
                    // The columns are module and variable name left-aligned in 30 characters each,
                    // the value right-aligned in 10, then the unit left-aligned in 15.
                    strWriter.WriteLine("{0,-30}{1,-30}{2,10}{3,-15}", module.Key, variable.Key, variable.Value.Value, variable.Value.Unit);
                }
            }
            strWriter.WriteLine("\nApply changes?");

            if (MessageBox.Show(strWriter.ToString(), "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                SetAffectedParameter(affected_parameters, SeverityID);
            }
        }

        /// <summary>
        /// For each differing variable, this converts the value and finds its VariableID by
        /// variable and module name. It then edits the state's existing entry or adds a new one. A
        /// new mild or moderate entry also gets the SeverityHandler's norm value in SevereValue.
        /// For example, a current value of 12 and a norm of 16 set as mild give MildValue 12 and
        /// SevereValue 16, and ModerateValue keeps its default. Editing an existing entry changes
        /// only the chosen column.
        /// </summary>
        private void SetAffectedParameter(Dictionary<string, ModuleData> affected_parameters, byte severity_id)
        {
            double severe;
            // This context only resolves VariableIDs and is disposed when the block ends; the
            // changes themselves are made on _diseaseState.
            using (DiseaseStateEntities entities = new DiseaseStateEntities("metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=C:\\Program Files (x86)\\AltaLor Medical\\Disease States\\DiseaseState.db;'"))
            {
                entities.Variables.Load();

                foreach (KeyValuePair<string, ModuleData> module in affected_parameters)
                {
                    foreach (KeyValuePair<string, VariableData> variable in module.Value.Variables)
                    {
                        // This uses the invariant culture, as SaveCustomViewModel's parsing does.
                        severe = ToDouble(variable.Value.Value);

                        //Get variable id from name and module name
                        long variable_id = entities.Variables.FirstOrDefault(var => var.Name == variable.Key && var.Modules.Name == module.Key).VariableID;

                        //set parameter
                        AffectedParameters affected_parameter = _diseaseState.AffectedParameters.FirstOrDefault(parameter => parameter.VariableID == variable_id);
                        if (affected_parameter == null)
                        {
                            //add
                            switch (severity_id)
                            {
                                case (int)severityEnum.MILD:
                                    _diseaseState.AffectedParameters.Add(
                                        new AffectedParameters
                                        {
                                            VariableID = variable_id,
                                            MildValue = severe,
                                            SevereValue = ToDouble(severity.GetNormValue(module.Key, variable.Key))
                                        });
                                    break;
                                case (int)severityEnum.MODERATE:
                                    _diseaseState.AffectedParameters.Add(
                                        new AffectedParameters
                                        {
                                            VariableID = variable_id,
                                            ModerateValue = severe,
                                            SevereValue = ToDouble(severity.GetNormValue(module.Key, variable.Key))
                                        });
                                    break;
                                // A severe set fills SevereValue with the current value itself, so
                                // no norm value is needed; the mild and moderate columns stay at
                                // their defaults.
                                case (int)severityEnum.SEVERE:
                                    _diseaseState.AffectedParameters.Add(
                                        new AffectedParameters
                                        {
                                            VariableID = variable_id,
                                            SevereValue = severe
                                        });
                                    break;
                            }
                        }
                        else
                        {
                            //edit
                            switch (severity_id)
                            {
                                case (int)severityEnum.MILD:
                                    affected_parameter.MildValue = severe;
                                    break;
                                case (int)severityEnum.MODERATE:
                                    affected_parameter.ModerateValue = severe;
                                    break;
                                case (int)severityEnum.SEVERE:
                                    affected_parameter.SevereValue = severe;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A lung value as a number: booleans as 1 and 0, as SaveCustomViewModel stores them.
        /// </summary>
        private static double ToDouble(string Value)
        {
            // bool.TryParse ignores case and surrounding spaces, so "True" gives 1 and "false"
            // gives 0. Otherwise "1.5" gives 1.5 under the invariant culture, null gives 0, and
            // other text throws FormatException to the caller.
            return bool.TryParse(Value, out bool flag) ? Convert.ToDouble(flag) : Convert.ToDouble(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The order fixes the bytes the commands pass: MILD 0, MODERATE 1, SEVERE 2.
        /// </summary>
        private enum severityEnum : byte { MILD, MODERATE, SEVERE };
    }
}

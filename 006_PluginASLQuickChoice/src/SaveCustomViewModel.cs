/*
 * Backs a dialog that stores the simulator's current parameter values as a custom disease state
 * under one patient type. SaveExecute compares the state's name with the patient type's existing
 * states, ignoring case, and takes one of three paths. It overwrites a custom state of that name
 * after confirmation, refuses when the name belongs to a default state, and otherwise adds a new
 * one. Both the add and overwrite paths turn each variable from the ParameterHandler into a number
 * and write it as SevereValue, using the entity context to map module and variable names to
 * VariableIDs. ToSave and the Close event report the outcome; no SaveChanges call is made here.
 */
using DiseaseStateDB;
using PipeConnector.ClientDataHandler;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LaerdalSimulatorAPI;
using System.Data;
using System.Collections.ObjectModel;
using CustomMessageBox;
using System.Data.Entity;
using ASLFileHandler;

namespace Plugin_ASLQuickChoice
{
    class SaveCustomViewModel
    {
        private ParameterHandler _paramHandler;
        private States _diseaseState;
        private PatientTypes _patientType;
        private DiseaseStateEntities _entities;
        private bool _toSave;
        /// <summary>
        /// Custom states (Immutable 0) of the given patient type, captured once in the constructor;
        /// SaveExecute adds to the patient type's States, not to this collection.
        /// </summary>
        private ObservableCollection<States> _customPatients;
        private bool _typesEnabled;
        /// <summary>
        /// Image path carried from the state being saved to the stored state it overwrites; set
        /// only on the overwrite path.
        /// </summary>
        private string selectedImage = "";

        public event EventHandler Close;

        /// <summary>
        /// Raised on cancel, overwrite and add, but not after the refusal message, so that path
        /// leaves the dialog open.
        /// </summary>
        private void OnClose(EventArgs e)
        {
            if (Close != null)
                Close(this, e);
        }

        public ICommand CancelCommand { get; internal set; }
        public ICommand SaveCommand { get; internal set; }
        public ICommand ChangeImageCommand { get; internal set; }
        public States DiseaseState { get { return _diseaseState; } }
        public PatientTypes PatientType { get { return _patientType; } }
        public DiseaseStateEntities Entities { get { return _entities; } }
        public bool ToSave { get { return _toSave; } }
        public ObservableCollection<States> CustomPatients { get { return _customPatients; } }
        public bool TypesEnabled {get { return _typesEnabled; }}
        public SaveCustomViewModel(DiseaseStateEntities Entities, PatientTypes Type, States DiseaseState, ParameterHandler parameter_handler)
        {
            _entities = Entities;
            _diseaseState = DiseaseState;
            _patientType = Type;
            _paramHandler = parameter_handler;
            CreateCancelCommand();
            CreateSaveCommand();
            // Immutable 0 marks user-made states; 1 marks defaults, which SaveExecute will not
            // overwrite.
            _customPatients = new ObservableCollection<States>(
                _entities.States.Where(x => x.PatientTypeID == Type.PatientTypeID && x.Immutable == 0)
                );
        }

        private void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand((o) =>
            {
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
            });
        }
        public void SaveExecute()
        {
            // The match ignores case, so saving "Asthma" while a custom "asthma" exists takes the
            // overwrite path.
            if (_patientType.States.Any(x => x.Name.ToLower() == _diseaseState.Name.ToLower() && x.Immutable == 0))
            {
                if (CustomDialog.Show("Do you want to overwrite " + _diseaseState.Name + "?", MessageBoxType.YesNo) == MessageBoxResult.Yes)
                {
                    // The image must be read from the incoming state before the next line replaces
                    // _diseaseState with the stored one; in the other order the stored state's own
                    // image would be copied onto itself.
                    selectedImage = DiseaseState.ImageSource;


                    // From here the stored custom state is edited in place; the incoming state
                    // object is dropped and never joins the patient type.
                    _diseaseState = _patientType.States.FirstOrDefault(x => x.Name.ToLower() == _diseaseState.Name.ToLower() && x.Immutable == 0);
                    
                    // Only the parameters and the image are carried over; the stored state keeps
                    // its own ID and its other fields.
                    UpdateAllParameters();
                    UpdateImage();
                    _toSave = true;
                    OnClose(EventArgs.Empty);
                }
            }
            else if (_patientType.States.Any(x => x.Name.ToLower() == _diseaseState.Name.ToLower() && x.Immutable == 1))
            {
                // A default state of the same name is never replaced; Close is not raised, so the
                // user can pick another name.
                CustomDialog.Show("Unable to overwrite the default AltaLor " + _diseaseState.Name + " model. Please use a different name.",
                    MessageBoxType.Information);
            }
            else
            { 
                // A new state has no stored parameters yet, so each variable is added as a fresh
                // entry rather than matched against existing ones.
                AddAllParameters();
                _patientType.States.Add(_diseaseState); _toSave = true;
                OnClose(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds one AffectedParameters entry per handler variable, with the value in SevereValue
        /// only. For "(bool)" and "default" types, "true" becomes 1 and "false" becomes 0 in any
        /// case, and null becomes 0. Other text is parsed with the invariant culture, so "0.5"
        /// gives 0.5 and "abc" skips that variable. Values of other types are parsed directly: null
        /// gives 0, and text that is not a number throws and is skipped by the outer catch.
        /// </summary>
        private void AddAllParameters()
        {
            // Loads every Variables row into the context before the per-variable lookups below.
            _entities.Variables.Load();
            double switch_on_value;
            foreach (KeyValuePair<string, ModuleData> module in _paramHandler.Modules)
            {
                foreach (KeyValuePair<string, VariableData> variable in _paramHandler.Modules[module.Key].Variables)
                {
                    // Any exception inside this block skips only the current variable; the loops
                    // carry on. That includes a name and module with no matching variable row,
                    // where FirstOrDefault returns null and reading VariableID throws.
                    try
                    {
                        if (variable.Value.Type == "(bool)" || variable.Value.Type == "default")
                        {
                            if (variable.Value.Value != null)
                            {
                                if (variable.Value.Value.ToLower() == "true")
                                {
                                    switch_on_value = 1;
                                }
                                else if (variable.Value.Value.ToLower() == "false")
                                {
                                    switch_on_value = 0;
                                }
                                else
                                {
                                    try
                                    {
                                        switch_on_value = Convert.ToDouble(variable.Value.Value, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception e)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                switch_on_value = 0;
                            }
                        }
                        else
                        {
                            // The invariant culture reads "." as the decimal point whatever the
                            // machine's locale.
                            switch_on_value = Convert.ToDouble(variable.Value.Value, System.Globalization.CultureInfo.InvariantCulture);
                        }

                        //Get variable id from name and module name
                        long variable_id = _entities.Variables.FirstOrDefault(var => var.Name == variable.Key && var.Modules.Name == module.Key).VariableID;

                        //add one parameter to state
                        _diseaseState.AffectedParameters.Add(
                            new AffectedParameters
                            {
                                VariableID = variable_id,
                                SevereValue = switch_on_value,
                                StateID = this._diseaseState.StateID
                            });
                    }
                    catch (Exception e)
                    {

                    }

                }

            }
        }

        /// <summary>
        /// Uses the same conversion as AddAllParameters, but matches each variable by VariableID
        /// against the stored state's entries. A match gets only its SevereValue replaced, keeping
        /// its mild and moderate values. A variable with no entry gets a new one. Entries for
        /// variables the handler no longer reports are left as they were.
        /// </summary>
        private void UpdateAllParameters()
        {
            _entities.Variables.Load();
            double switch_on_value;
            foreach (KeyValuePair<string, ModuleData> module in _paramHandler.Modules)
            {
                foreach (KeyValuePair<string, VariableData> variable in _paramHandler.Modules[module.Key].Variables)
                {
                    try
                    {
                        if (variable.Value.Type == "(bool)" || variable.Value.Type == "default")
                        {
                            if (variable.Value.Value != null)
                            {
                                if (variable.Value.Value.ToLower() == "true")
                                {
                                    switch_on_value = 1;
                                }
                                else if (variable.Value.Value.ToLower() == "false")
                                {
                                    switch_on_value = 0;
                                }
                                else
                                {
                                    try
                                    {
                                        switch_on_value = Convert.ToDouble(variable.Value.Value, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception e)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                switch_on_value = 0;
                            }
                        }
                        else
                        {
                            switch_on_value = Convert.ToDouble(variable.Value.Value, System.Globalization.CultureInfo.InvariantCulture);
                        }

                        //Get variable id from name and module name
                        long variable_id = _entities.Variables.FirstOrDefault(var => var.Name == variable.Key && var.Modules.Name == module.Key).VariableID;

                        AffectedParameters affected_parameter = _diseaseState.AffectedParameters.FirstOrDefault(parameter => parameter.VariableID == variable_id);
                        // Unlike AddAllParameters, no StateID is set here; the new entry is tied
                        // to the state only by being added to its collection.
                        if (affected_parameter == null)
                        {
                            //add one parameter to state if does not exist
                            _diseaseState.AffectedParameters.Add(
                                new AffectedParameters
                                {
                                    VariableID = variable_id,
                                    SevereValue = switch_on_value
                                });
                        }
                        else
                        {
                            affected_parameter.SevereValue = switch_on_value;
                        }

                    }
                    catch (Exception e)
                    {

                    }

                }

            }
        }

        /// <summary>
        /// Copies whatever the incoming state held, including null, onto the stored state.
        /// </summary>
        private void UpdateImage()
        {
            _diseaseState.ImageSource = selectedImage;
        }
    }
}

/*
 * Hosts a two-list WPF screen for moving patient disease-state models between the local database
 * and .pat files. The view model opens the SQLite database through Entity Framework. It then fills
 * the left list either from a chosen .pat file (import) or from the database's mutable states
 * (export). List selections are copied from the code-behind into the view model, and the move
 * commands shift those states between the two lists. Export writes the right list to a file and
 * import merges it into the database by name; both then raise CloseRequest, which closes the
 * hosting window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Collections.ObjectModel;
using System.Data.Entity;
using DiseaseStateDB;
using Microsoft.Win32;
using ModelTransferUtility.Model;

namespace ModelTransferUtility
{
    /// <summary>
    /// Interaction logic for ModelTransferUtility.xaml
    /// </summary>
    public partial class ModelTransferUtility : UserControl
    {
        private ModelTransferUtilityViewModel viewModel;

        public bool Cancel { get; set; }


        /// <summary>
        /// With no option the control opens in import mode, which shows the open-file dialog while
        /// constructing.
        /// </summary>
        public ModelTransferUtility() : this("import")
        {
        }


        /// <summary>
        /// Closes the host only when the control sits directly in a Window; under any other parent
        /// the request has no effect.
        /// </summary>
        private void ViewModel_CloseRequest(object sender, EventArgs e)
        {
            if (this.Parent is Window)
            {
                ((Window)this.Parent).Close();
            }
        }

        public ModelTransferUtility(string option)
        {
            InitializeComponent();

            viewModel = new ModelTransferUtilityViewModel(option);
            // Cancel is copied once here and is already final, because the view model's
            // constructor runs the open dialog. A caller can therefore read it right after
            // constructing to see that an import was abandoned.
            Cancel = viewModel.Cancel;
            DataContext = viewModel;
            // An option other than import or export leaves the labels as designed in the markup.
            if (option == "import")
            {
                LeftLabel.Text = "Available Models:";
                RightLabel.Text = "Models to Import:";
            }

            else if (option == "export")
            {
                LeftLabel.Text = "Available Models:";
                RightLabel.Text = "Models to Export:";
            }

            viewModel.CloseRequest += ViewModel_CloseRequest;
        }

        private ListBoxItem _dragged;


        /// <summary>
        /// The selection is copied into a new list, so a move command walks its own copy, and
        /// selection changes raised while items move only replace the field. Any selected item that
        /// is not a States makes Cast throw.
        /// </summary>
        private void LeftStatesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lst = ((ListBox)sender).SelectedItems;
            viewModel.SelectedLeftStates = lst.Cast<States>().ToList();
        }

        private void RightStatesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lst = ((ListBox)sender).SelectedItems;
            viewModel.SelectedRightStates = lst.Cast<States>().ToList();
        }
    }

    class ModelTransferUtilityViewModel
    {
        #region Instance Variables

        /// <summary>
        /// One context serves the control's whole lifetime: loaded states, patient types and
        /// variables live in its Local cache, and ImportModels saves through it.
        /// </summary>
        private DiseaseStateEntities entities;

        public bool Cancel { get; set; }

        #endregion

        #region Events

        public event EventHandler CloseRequest;

        void SendCloseRequest()
        {
            if (CloseRequest != null)
                CloseRequest(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string Property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
        }
        #endregion

        #region Presentation Properties

        /// <summary>
        /// Database states with Immutable equal to 0. In export mode the left list is this same
        /// collection instance.
        /// </summary>
        public ObservableCollection<States> States { get; private set; }
        public List<States> SelectedLeftStates;

        public ObservableCollection<States> LeftStates { get; private set; }
        public List<States> SelectedRightStates;

        public ObservableCollection<States> RightStates { get; private set; }

        private bool _importing = false;
        public bool Importing
        {
            get { return _importing; }
            set { _importing = value; OnPropertyChanged("Importing"); }
        }

        private bool _exporting = false;

        public bool Exporting
        {
            get { return _exporting; }
            set { _exporting = value; OnPropertyChanged("Exporting"); }
        }

        #endregion

        #region Interactor Methods

        public ICommand ExportCommand { get; internal set; }

        public ICommand ImportCommand { get; internal set; }

        public ICommand MoveRightCommand { get; internal set; }

        public ICommand MoveLeftCommand { get; internal set; }

        #endregion

        /// <summary>
        /// Connects to a fixed database file using the Entity Framework metadata and the SQLite
        /// provider. It loads every state and patient type so the filters and lookups below run
        /// against Local in memory.
        /// </summary>
        public ModelTransferUtilityViewModel(string option)
        {
            string connectionString;
            connectionString = @"metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=C:\Program Files (x86)\AltaLor Medical\Disease States\DiseaseState.db;'";

            entities = new DiseaseStateEntities(connectionString);
            entities.States.Load();
            entities.PatientTypes.Load();

            var mutableStates = from state in entities.States.Local
                where state.Immutable == 0
                select state;


            States = new ObservableCollection<States>(mutableStates);
            RightStates = new ObservableCollection<States>();
            LeftStates = new ObservableCollection<States>();
            SelectedLeftStates = new List<States>();
            SelectedRightStates = new List<States>();

            // Import fills the left list from a file, which opens a dialog now, while export shows
            // the mutable database states. Any other option leaves the left list empty and both
            // modes false.
            if (option == "import")
            {
                Importing = true;
                Exporting = false;
                LeftStates = LoadStatesFromFile();
            }
            else if (option == "export")
            {
                Importing = false;
                Exporting = true;
                LeftStates = States;
            }

            // Each command ignores its parameter.
            ExportCommand = new RelayCommand((o) => ExportModels());
            ImportCommand = new RelayCommand((o) => ImportModels());
            MoveRightCommand = new RelayCommand((o) => MoveStatesRight());
            MoveLeftCommand = new RelayCommand((o) => MoveStatesLeft());

        }

        /// <summary>
        /// Reads every model in the chosen file and returns them as new States entities that are
        /// not added to the context. A cancelled dialog sets Cancel and returns an empty
        /// collection.
        /// </summary>
        private ObservableCollection<States> LoadStatesFromFile()
        {
            ObservableCollection<States> states = new ObservableCollection<States>();
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".pat";
            dlg.Filter = "PAT Files (*.pat)|*.pat";

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string filename = dlg.FileName;
                // The binder limits deserialization to the model types, so a file naming any other
                // type throws SerializationException out of this method.
                IFormatter formatter = new BinaryFormatter { Binder = new StateModelBinder() };
                Stream stream = new FileStream(filename,
                    FileMode.Open, FileAccess.Read, FileShare.Read);
                // Export writes the models back to back with no count, so reading continues until
                // the stream's end; for a file holding three models the loop runs three times.
                while (stream.Position != stream.Length)
                {
                    StateModel stateIn = (StateModel) formatter.Deserialize(stream);
                    states.Add(stateIn.ConvertToDbState());
                }

                stream.Close();
            }
            else
            {
                Cancel = true;
            }

            return states;

        }

        /// <summary>
        /// Writes each state in the right list to a chosen .pat file, then requests closing whether
        /// or not the dialog was confirmed.
        /// </summary>
        private void ExportModels()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".pat";
            dlg.Filter = "PAT Files (*.pat)|*.pat";
            dlg.FileName = "MyPatientModels";

            // Points the dialog at a folder under the user profile, creating the folder if needed.
            // Any failure is ignored and the dialog opens without that initial folder.
            try
            {
                var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var path = @"\Laerdal Simulation\ASL Lung Models";
                if (!Directory.Exists(myDocuments + path))
                {
                    Directory.CreateDirectory(myDocuments + path);
                }

                dlg.InitialDirectory = myDocuments + path;
            }

            catch (Exception)
            {
                
            }
            
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string filename= dlg.FileName;
                IFormatter formatter = new BinaryFormatter();
                // Deleting first means the Append mode below starts from an empty file, so an
                // overwritten file holds only this export.
                if (File.Exists(filename))
                    File.Delete(filename);
                Stream stream = new FileStream(filename,
                    FileMode.Append, FileAccess.Write, FileShare.None);
                // Each state is wrapped in a StateModel and serialized in turn, producing the
                // concatenated stream that LoadStatesFromFile reads.
                foreach (var state in RightStates)
                {
                    StateModel stateOut = new StateModel(state);
                    formatter.Serialize(stream, stateOut);

                }

                stream.Close();
                MessageBox.Show(string.Format("{0} model(s) have been saved to {1}.", RightStates.Count, System.IO.Path.GetFileName(filename)), "Export Complete");
            }

            SendCloseRequest();
        }

        /// <summary>
        /// Merges the right list into the database. A name already used by a mutable state,
        /// compared case-insensitively, is overwritten only if the user agrees; any other name
        /// becomes a new state under its patient type.
        /// </summary>
        private void ImportModels()
        {
            foreach (var StateIn in RightStates)
            {
                if (entities.States.Local.Any(state => state.Name.ToLower() == StateIn.Name.ToLower() && state.Immutable == 0))
                {
                    if (MessageBox.Show("Do you want to overwrite " + StateIn.Name +"?", "Overwrite?",  MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        // This lookup queries the set by name alone, without the Immutable filter
                        // used in the check above.
                        var existingState = entities.States.FirstOrDefault(states => states.Name.ToLower() == StateIn.Name.ToLower());
                        UpdateAllParams(existingState, StateIn.AffectedParameters);
                    }

                }
                else
                {
                    // The patient type comes from the loaded cache, matched on the file's
                    // PatientTypeID.
                    var pType = entities.PatientTypes.Local.FirstOrDefault(type => type.PatientTypeID == StateIn.PatientTypeID);
                    var newState = new States
                    {
                        Name = StateIn.Name,
                        ImageSource = StateIn.ImageSource,
                        Immutable = StateIn.Immutable,
                        AffectedParameters = new ObservableCollection<AffectedParameters>(),
                        PatientTypeID = StateIn.PatientTypeID,
                        PatientTypes = pType,
                        PatTypStateID = StateIn.PatTypStateID
                    };

                    AddAllParams(newState, StateIn.AffectedParameters);
                    // Adding the state to the tracked patient type's States collection is what
                    // brings it into the context for SaveChanges.
                    pType.States.Add(newState);
                 
                }

            }

            // All additions and updates are written in one SaveChanges call after the loop.
            entities.SaveChanges();

            MessageBox.Show(string.Format("{0} model(s) have been imported.", RightStates.Count), "Import Complete");

            SendCloseRequest();
        }

        /// <summary>
        /// Moves the selected states between the bound collections, so both lists update as each
        /// item moves. In export mode, removing from LeftStates also removes from States, since
        /// they are one collection.
        /// </summary>
        private void MoveStatesRight()
        {
            foreach (var state in SelectedLeftStates)
            {
                LeftStates.Remove(state);
                RightStates.Add(state);
            }

        }

        private void MoveStatesLeft()
        {
            foreach (var state in SelectedRightStates)
            {
                LeftStates.Add(state);
                RightStates.Remove(state);
            }
        }

        /// <summary>
        /// Loads the variables, then copies each incoming parameter onto the new state, taking
        /// VariableID from the matching loaded variable. An unknown VariableID makes First throw:
        /// the error is shown, parameters copied before it stay on the state, and the caller still
        /// adds the state.
        /// </summary>
        private void AddAllParams(States newState, ObservableCollection<AffectedParameters> parametersIn)
        {
            entities.Variables.Load();

            try
            {
                
                foreach (var param in parametersIn)
                {
                    DiseaseStateDB.Variables variable = entities.Variables.Local.First(v => v.VariableID == param.VariableID);
                    AffectedParameters newParam = new AffectedParameters
                    {
                        VariableID = variable.VariableID,
                        MildValue = param.MildValue,
                        ModerateValue = param.ModerateValue,
                        SevereValue = param.SevereValue,
                        StateID = newState.StateID,
                    };

                    

                    newState.AffectedParameters.Add(newParam);

                }
            }

            catch (Exception e)
            {
                MessageBox.Show("Error importing model " + newState.Name + ": " + e.ToString());
            }

            
        }

        /// <summary>
        /// Matches incoming parameters to the existing state's parameters by VariableID. A match
        /// has its three values overwritten, a new VariableID is added, and existing parameters
        /// absent from the file stay unchanged. For example, existing variables 1 and 2 with
        /// incoming 2 and 3 leave 1 as is, update 2 and add 3.
        /// </summary>
        private void UpdateAllParams(States existingState, ObservableCollection<AffectedParameters> parameters)
        {


            try
            {
                foreach (var param in parameters)
                {
                    var affectedParam = existingState.AffectedParameters.FirstOrDefault(parameter => parameter.VariableID == param.VariableID);
                    

                    if (affectedParam == null)
                    {
                        existingState.AffectedParameters.Add(new AffectedParameters
                        {
                            VariableID = param.VariableID,
                            MildValue = param.MildValue,
                            ModerateValue = param.ModerateValue,
                            SevereValue = param.SevereValue,
                            StateID = existingState.StateID
                        });

                    }
                    else
                    {
                        affectedParam.MildValue = param.MildValue;
                        affectedParam.ModerateValue = param.ModerateValue;
                        affectedParam.SevereValue = param.SevereValue;

                    }

                   

                }

            }

            catch (Exception e)
            {
                MessageBox.Show("Error updating model " + existingState.Name + ": " + e.ToString());
            }

            
        }
    }
}

/*
 * View model that loads patient types, states, variables and modules from a SQLite database
 * through Entity Framework into the window's resources, keeping edits in one context until Save or
 * Restore. Refresh disposes that context and rebinds the CollectionViewSources, so it reloads
 * after a save and discards unsaved edits on restore. Deletions arrive two ways: through the
 * Remove context-menu command, and through grid edits that raise selection or collection-change
 * events. The removing flag keeps the event path silent while the command runs, and the remove
 * helpers act only on types and states whose Immutable is zero.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Windows;
using ASLFileHandler;
using System.Windows.Data;
using Microsoft.TeamFoundation.MVVM;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Collections.Specialized;

namespace DiseaseStateConfigurator
{
    class MainWindowViewModel
    {
        

        /// <summary>
        /// Replaced on every Refresh; all pending edits live here until SaveChanges.
        /// </summary>
        private DiseaseStateEntities entities;

        /// <summary>
        /// Window resources fetched in Connect; Refresh needs them set, so Connect must run before
        /// any Refresh.
        /// </summary>
        private CollectionViewSource patientTypeViewSource;
        private CollectionViewSource variableViewSource;
        private CollectionViewSource moduleViewSource;
        private Window main_window;

        /// <summary>
        /// Raises CloseEvent only if a handler is attached.
        /// </summary>
        private void OnClose(EventArgs e)
        {
            if (CloseEvent != null)
                CloseEvent(this, e);
        }

        public event EventHandler CloseEvent;

        #region commands

        public ICommand SaveCommand { get; internal set; }
        public ICommand RemoveCommand { get; internal set; }
        public ICommand RestoreCommand { get; internal set; }
        public ICommand CloseCommand { get; internal set; }

        #endregion

        #region constructors
        /// <summary>
        /// SetConfiguration has to run before any DiseaseStateEntities is created, because Entity
        /// Framework fixes its configuration on first use.
        /// </summary>
        public MainWindowViewModel(Window MainWindow)
        {
            DbConfiguration.SetConfiguration(new SQLiteConfiguration());

            main_window = MainWindow;
 

            CreateSaveCommand();
            CreateRemoveCommand();
            CreateRestoreCommand();
            CreateCloseCommand();

            // finds the startup directory path and removes the /bin/Debug.
            string path = System.Environment.CurrentDirectory;
            // When the last path segment is Debug, the final 10 characters are cut, which is the
            // length of \bin\Debug, so X\bin\Debug becomes X.
            int pos = path.LastIndexOf(@"\");
            if (path.Substring(pos + 1, path.Length - pos - 1) == "Debug")
                path = path.Substring(0, path.Length - 10);

            // sets this as the base directory.
            AppDomain.CurrentDomain.SetData("DataDirectory", path);
            PathHandler.Init();
        }

        /// <summary>
        /// Called from Window_Loaded; FindResource throws if one of these keys is missing from the
        /// window's resources.
        /// </summary>
        public void Connect()
        {
            patientTypeViewSource = (CollectionViewSource)main_window.FindResource("patientTypeViewSource");
            variableViewSource = (CollectionViewSource)main_window.FindResource("variableViewSource");
            moduleViewSource = (CollectionViewSource)main_window.FindResource("moduleViewSource");

            Refresh();
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Disposing the old context drops every unsaved change. Each set is loaded, and its Local
        /// collection, which tracks later adds and removals, becomes the view source so grid edits
        /// reach the context.
        /// </summary>
        private void Refresh()
        {
            if (entities != null)
                entities.Dispose();

            entities = new DiseaseStateEntities();

            entities.PatientTypes.Load();
            patientTypeViewSource.Source = entities.PatientTypes.Local;

            entities.Variables.Load();
            variableViewSource.Source = entities.Variables.Local;

            entities.Modules.Load();
            moduleViewSource.Source = entities.Modules.Local;
            
        }

        /// <summary>
        /// Selecting a type binds its States to patientTypeStatesViewSource; the handler is removed
        /// before being added, so repeated selection leaves it attached once.
        /// </summary>
        public void PatientTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 0)
            {
                PatientType patient_type = e.AddedItems[0] as PatientType;
                if (patient_type != null)
                {
                    ObservableCollection<State> PatientTypeStates = patient_type.States;
                    PatientTypeStates.CollectionChanged -= States_collection_CollectionChanged;
                    PatientTypeStates.CollectionChanged += States_collection_CollectionChanged;
                    CollectionViewSource patientTypeStatesViewSource = (CollectionViewSource)main_window.FindResource("patientTypeStatesViewSource");
                    patientTypeStatesViewSource.Source = PatientTypeStates;
                }
            }
            else if (e.RemovedItems[0] is PatientType && entities.Entry(e.RemovedItems[0]).State == EntityState.Deleted)
            {
                // With nothing newly selected, a type whose row the grid deleted is handled as a
                // deletion; one merely deselected, or left behind when Refresh rebinds the grid,
                // is not.
                foreach (PatientType removed_type in e.RemovedItems)
                    RemoveType(removed_type);
            }
        }
        /// <summary>
        /// Fires when states leave the selected type's States collection; each removed state goes
        /// to the prompting RemoveState, which does nothing while RemoveExecute runs.
        /// </summary>
        public void States_collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // removes the affected parameters of the removed states.
            if (e.Action == NotifyCollectionChangedAction.Remove)
                foreach (State item_to_remove in e.OldItems)
                    RemoveState(item_to_remove);
        }
        /// <summary>
        /// Path for a type deleted in the grid: asks once, then detaches the States handler so
        /// removing the states one by one does not prompt again, and reattaches it afterwards.
        /// </summary>
        private void RemoveType(PatientType type)
        {
            
            if (type.Immutable == 0 && !removing && RemoveDialog())
            {
                type.States.CollectionChanged -= States_collection_CollectionChanged;
                RemoveStates(type, true);
                entities.PatientTypes.Remove(type);
                type.States.CollectionChanged += States_collection_CollectionChanged;
            }
        }
        /// <summary>
        /// Asks once, then removes each state with Force set.
        /// </summary>
        private void RemoveStates(PatientType Type)
        {
            if (RemoveDialog())
            {
                
                foreach (State state_to_remove in Type.States)
                {
                    RemoveState(state_to_remove, true);
                }
            }
        }
        /// <summary>
        /// Prompting overload used by the collection handler; it is skipped while removing is true.
        /// </summary>
        private void RemoveState(State State)
        {
            if (State.Immutable == 0 && !removing && RemoveDialog())
            {
                RemoveParameters(State, true);
                entities.States.Remove(State);
            }
        }
        /// <summary>
        /// Removes element 0 until the list is empty, relying on each removal from the set also
        /// taking it out of State.AffectedParameters.
        /// </summary>
        private void RemoveParameters(State State)
        {
            if (State.Immutable == 0 && RemoveDialog())
            {
                while (State.AffectedParameters.Count > 0)
                {
                    entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                }
            }

        }

        /// <summary>
        /// Force skips the confirmation; either way the states are force-removed with the handler
        /// detached, before the type itself is removed.
        /// </summary>
        private void RemoveType(PatientType type, bool Force)
        {
            if (type.Immutable == 0)
            {
                if (!Force)
                {
                    if (RemoveDialog())
                    {
                        type.States.CollectionChanged -= States_collection_CollectionChanged;
                        RemoveStates(type, true);
                        entities.PatientTypes.Remove(type);
                        type.States.CollectionChanged += States_collection_CollectionChanged;
                    }
                }
                else
                {
                    type.States.CollectionChanged -= States_collection_CollectionChanged;
                    RemoveStates(type, true);
                    entities.PatientTypes.Remove(type);
                    type.States.CollectionChanged += States_collection_CollectionChanged;
                }
            }


        }
        /// <summary>
        /// Force skips the single confirmation; the loop always takes the first state, relying on
        /// each removal shrinking Type.States.
        /// </summary>
        private void RemoveStates(PatientType Type, bool Force)
        {
            if (Force)
            {
                while (Type.States.Count > 0)
                {
                    RemoveState(Type.States[0], true);
                }
            }
            else
                if (RemoveDialog())
            {
                
                while (Type.States.Count > 0)
                {
                    RemoveState(Type.States[0], true);
                }
            }
        }
        /// <summary>
        /// Unlike the one-argument overload, this ignores the removing flag, so RemoveExecute can
        /// use it; parameters are removed before the state.
        /// </summary>
        private void RemoveState(State State, bool Force)
        {
            if(State.Immutable == 0)
                if (!Force)
                {
                    if (RemoveDialog())
                    {
                        RemoveParameters(State, true);
                        entities.States.Remove(State);
                    }
                }
                else
                {
                    RemoveParameters(State, true);
                    entities.States.Remove(State);
                }
        
        }
        /// <summary>
        /// Forced removal skips the prompt, but a nonzero Immutable on the state leaves its
        /// parameters in place either way.
        /// </summary>
        private void RemoveParameters(State State, bool Force)
        {
            if (State.Immutable == 0)
            {
                if (Force)
                {
                    while (State.AffectedParameters.Count > 0)
                    {
                        entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                    }
                }

                else
                    if (RemoveDialog())
                {
                    while (State.AffectedParameters.Count > 0)
                    {
                        entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                    }
                }
            }
        }
        /// <summary>
        /// True only when the user answers Yes.
        /// </summary>
        private bool RemoveDialog()
        {
            if (MessageBox.Show("Do you really want to delete this entry permanently?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region save commands
        private void CreateSaveCommand()
        {
            SaveCommand = new RelayCommand(SaveExecute);
        }
        /// <summary>
        /// After a validation failure nothing is refreshed, so the edits stay in the context for
        /// another try; after a successful save, Refresh reloads everything into a new context.
        /// </summary>
        public void SaveExecute()
        {
            if (MessageBox.Show("Do you want to save changes?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    entities.SaveChanges();
                    Refresh();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
                    string message = "The changes could not be saved.";
                    // Each validation error is appended on its own line under the opening
                    // sentence.
                    foreach (var result in ex.EntityValidationErrors)
                        foreach (var error in result.ValidationErrors)
                            message += Environment.NewLine + error.ErrorMessage;
                    MessageBox.Show(message, "Error", MessageBoxButton.OK);
                }
            }
        }
        #endregion

        #region remove commands
        private void CreateRemoveCommand()
        {
            // The Action<object> form passes the command parameter, which RemoveExecute expects to
            // be the clicked MenuItem.
            RemoveCommand = new RelayCommand(new Action<object>(RemoveExecute));
        }
        /// <summary>
        /// True during RemoveExecute, so the event-driven, prompting removal paths stay idle while
        /// the command removes entities itself.
        /// </summary>
        bool removing = false;
        /// <summary>
        /// Walks MenuItem, ContextMenu and PlacementTarget to find the right-clicked grid, then
        /// removes its selected item by type. An AffectedParameter is removed with no prompt and no
        /// Immutable check.
        /// </summary>
        public void RemoveExecute(object sender)
        {
            MenuItem mi = sender as MenuItem;
            ContextMenu cm = mi.Parent as ContextMenu;
            DataGrid dg = cm.PlacementTarget as DataGrid;

            removing = true;

            if (dg.SelectedItem is PatientType)
                RemoveType(dg.SelectedItem as PatientType, false);
            else if (dg.SelectedItem is State)
                RemoveState(dg.SelectedItem as State, false);
            else if (dg.SelectedItem is AffectedParameter)
                entities.AffectedParameters.Remove(dg.SelectedItem as AffectedParameter);

            removing = false;
        }
        internal void DataGridContext(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region restore commands
        private void CreateRestoreCommand()
        {
            RestoreCommand = new RelayCommand(RestoreExecute);
        }
        /// <summary>
        /// Because Refresh disposes the context, every unsaved edit is thrown away and the grids
        /// show the database again.
        /// </summary>
        public void RestoreExecute()
        {
            if (MessageBox.Show("Do you want to restore the settings?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Refresh();
            }
        }
        #endregion

        #region close commands
        private void CreateCloseCommand()
        {
            CloseCommand = new RelayCommand(CloseExecute);
        }
        /// <summary>
        /// Raising CloseEvent runs MainWindow's handler, which closes the window.
        /// </summary>
        public void CloseExecute()
        {
            if (MessageBox.Show("Do you really want to close?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                OnClose(EventArgs.Empty);
            }
        }
        #endregion
    }
}

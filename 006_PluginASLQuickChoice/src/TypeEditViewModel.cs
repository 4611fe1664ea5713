/*
 * Backs a confirm-or-cancel dialog for one patient type. Save asks whether to keep changes, sets
 * ToSave on Yes and raises Close either way; Cancel raises Close only. The patient type is exposed
 * as it was passed in, not copied.
 */
using DiseaseStateDB;
using PipeConnector.ClientDataHandler;
using System;
using System.Windows;
using System.Windows.Input;

namespace Plugin_ASLQuickChoice
{
    class TypeEditViewModel
    {
        private ConfigHandler config;
        private PatientTypes _patientType;
        private bool _toSave;
        private SeverityHandler severity;

        public event EventHandler Close;

        private void OnClose(EventArgs e)
        {
            if (Close != null)
                Close(this, e);
        }

        public ICommand CancelCommand { get; internal set; }
        public ICommand SaveCommand { get; internal set; }
        public PatientTypes PatientType { get { return _patientType; } }
        public bool ToSave { get { return _toSave; } }
        public TypeEditViewModel(PatientTypes PatientType)
        {
            _patientType = PatientType;
            CreateCancelCommand();
            CreateSaveCommand();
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
            // A No answer still closes the dialog, leaving ToSave false unless an earlier Yes set
            // it.
            if (MessageBox.Show("Do you want to save changes?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes) _toSave = true;
            OnClose(EventArgs.Empty);
        }

    }
}

/*
 * Opens the patient type editor window, binds its layout root to a TypeEditViewModel for the given
 * type, and closes the window when the view model raises Close.
 */
using System.Windows;
using System.Windows.Controls;

using LaerdalSimulatorAPI;
using PipeConnector;
using Syncfusion.Windows.Controls.Input;

using ASLFileHandler;
using DiseaseStateDB;
using System.Data.Entity;
using System.Windows.Resources;


namespace Plugin_ASLQuickChoice
{
    /// <summary>
    /// Interaction logic for TypeEdit.xaml
    /// </summary>
    public partial class TypeEdit : Window
    {
        public TypeEdit(PatientTypes PatientType)
        {
            this.InitializeComponent();

            TypeEditViewModel vm = new TypeEditViewModel(PatientType);
            vm.Close += (sender, e) => { Close(); };
            layoutRoot.DataContext = vm;
        }
    }
}

/*
 * Opens the state editor window. Once the XAML is loaded, a StateEditViewModel built from the
 * given state, config, severity handler and duplicate flag becomes the layout root's data context,
 * and its Close event closes the window.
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
    /// Interaction logic for StateEdit.xaml
    /// </summary>
    public partial class StateEdit : Window
    {
        public StateEdit(States DiseaseState, PipeConnector.ClientDataHandler.ConfigHandler Config, SeverityHandler Severity, bool Duplicate)
        {
            this.InitializeComponent();

            StateEditViewModel vm = new StateEditViewModel(DiseaseState, Config, Severity, Duplicate);
            vm.Close += (sender, e) => { Close(); };
            layoutRoot.DataContext = vm;
            
        }
    }
}

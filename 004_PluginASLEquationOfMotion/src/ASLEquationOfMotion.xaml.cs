using Plugin_ASLMonitor;
using System.Windows.Controls;

namespace Plugin_ASLEquationOfMotion
{
    /// <summary>
    /// The equation of motion, Pmus + Paw = V/C + R·flow, drawn from the data of one
    /// ASLMonitorViewModel: continuously or for the last breath.
    /// </summary>
    public partial class ASLEquationOfMotion : UserControl
    {
        public ASLMonitorViewModel ViewModel { get; internal set; }

        public ASLEquationOfMotion(bool LaerdalEnvironment = false)
        {
            InitializeComponent();
            ViewModel = new ASLMonitorViewModel(LaerdalEnvironment);
            // Closes the data pipe when the host's dispatcher shuts down.
            Dispatcher.ShutdownStarted += ViewModel.EndViewModel;
            // The data goes to the equation buffers from the start, as the selector shows.
            ViewModel.SelectorCommand.Execute(true);
            DataContext = ViewModel;
        }
    }
}

using System.Windows.Controls;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Code-behind of ASLMonitor.xaml (IMessages.cs holds the delegate and IMessages the
    /// non-UI classes use): the monitor plug-in's view, the waveform chart (VentMon) and the
    /// breath-by-breath values of one ASLMonitorViewModel.
    /// </summary>
    public partial class ASLMonitor : UserControl
    {
        public ASLMonitorViewModel ViewModel { get; internal set; }

        public ASLMonitor(bool LaerdalEnvironment = false)
        {
            InitializeComponent();
            ViewModel = new ASLMonitorViewModel(LaerdalEnvironment);
            // Closes the data pipe when the host's dispatcher shuts down.
            Dispatcher.ShutdownStarted += ViewModel.EndViewModel;
            ventMon.ASLMonitorViewModel = ViewModel;
            DataContext = ViewModel;
        }
    }
}

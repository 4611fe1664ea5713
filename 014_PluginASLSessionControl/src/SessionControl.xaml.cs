/*
 * Builds the session user control and makes a new view model its DataContext, closing that view
 * model's pipe when the dispatcher shuts down. In the device mode read by the view model's static
 * constructor, the control disables configuration, shows a red connect button, hides the fourth
 * grid column and relabels the status header. It also reports the manikin address at once and
 * makes a single connect attempt three seconds later. EndSimulation ends and then disconnects the
 * session, ignoring any exception.
 */
using LaerdalSimulatorAPI;
using Microsoft.Win32;
using PipeConnector;
using PipeConnector.ClientDataHandler;
using PipeConnector.ErrorDataHandler;
using PipeConnector.GeneralDataHandler;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Plugin_ASLSessionControl
{
    /// <summary>
    /// Interaction logic for SessionControl.xaml
    /// </summary>
    public partial class SessionControl : UserControl
    {
        private SessionControlViewModel view_model;
        private DispatcherTimer connectTimer;
        private bool loaded = false;

        public SessionControl()
        {
            CtorActions();
        }
        public SessionControl(bool LaerdalEnvironment = false)
        {
            CtorActions(LaerdalEnvironment);
        }

        private void CtorActions(bool LaerdalEnvironment = false)
        {
            InitializeComponent();
            view_model = new SessionControlViewModel(LaerdalEnvironment);
            DataContext = view_model;
            this.Dispatcher.ShutdownStarted += view_model.EndViewModel;

            if (SessionControlViewModel.ISLMODE)
            {
                ConfigureButton.IsEnabled = false;
                ConnectButton.Visibility = Visibility.Visible;
                ConnectButton.Background = Brushes.DarkRed;
                MainDisplay.ColumnDefinitions[3].Width = new GridLength(0);
                DeviceHeader.Text = "ALM Status:";
                connectTimer = new DispatcherTimer(DispatcherPriority.Background);
                connectTimer.Tick += ConnectTimer_Tick;
                connectTimer.Interval = new TimeSpan(0, 0, 3);
                connectTimer.Start();
                view_model.ConfigureIPAddress();
            }
        }

        private void ConnectTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once. ConnectionExecute then runs on the UI
            // thread, including its sleeps.
            connectTimer.Stop();
            view_model.ConnectionExecute(true);

        }

        public void EndSimulation()
        {
            try
            {
                // Any exception is swallowed, and a throw from EndSimulation skips Disconnect.
                view_model.SessionHandler.EndSimulation();
                view_model.SessionHandler.Disconnect();
            }
            catch { }
        }
    }


    internal class WpfMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}

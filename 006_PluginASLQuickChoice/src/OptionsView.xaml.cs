using System;
using System.Windows;
using System.Windows.Input;

namespace Plugin_ASLQuickChoice
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : Window
    {
        


        public string Result => _result;

        /// <summary>
        /// Stays "cancel" unless a command sets another result before the window closes.
        /// </summary>
        private string _result = "cancel";


        public void SetResult(string Result) => _result = Result;

        public OptionsView()
        {
            InitializeComponent();
            var vm = new OptionsViewViewmodel(this);
            DataContext = vm;
            vm.Close += (sender, e) => Close();
            MouseMove += Window_MouseMove;
            MouseDown += Window_MouseDown;
            Activated += Window_Activated;
        }

        private double posX;
        private double posY;

        /// <summary>
        /// Position comes from the last MouseMove; a click outside the window bounds closes it,
        /// which only works because the mouse is captured.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Checks if mouse down was inside or outside window
            if (posX < 0 || posX > Width ||
                posY < 0 || posY > Height)
            {
                Close();
            }
        }

        void Window_MouseMove(object sender, MouseEventArgs e)
        {
            posX = e.GetPosition(this).X;
            posY = e.GetPosition(this).Y;
        }

        /// <summary>
        /// Capturing the mouse lets clicks outside the window still reach this window, so an
        /// outside click can close it.
        /// </summary>
        void Window_Activated(object sender, EventArgs e)
        {
            // Only listen for clicks inside the window.
            // The window loses the capture once the mouse moves outside
            Mouse.Capture(this, CaptureMode.SubTree);
        }

    }
}

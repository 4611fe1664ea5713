/*
 * Shows a modal message dialog and returns which button the user clicked. The type-based Show maps
 * each MessageBoxType to a button set and image, then calls the button-based Show. That method
 * creates a new dialog, stores it in a static field, sets which buttons are visible, resets the
 * static result to No, and blocks in ShowDialog. Button_Click writes the result into the shared
 * static field, closes the dialog and clears the field, so Show returns that value once ShowDialog
 * ends.
 */
using System.Windows;

namespace CustomMessageBox
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomDialog : Window
    {
        /// <summary>
        /// Dialog currently on screen; Show assigns it, SetButtonVisiblity and Button_Click read
        /// it, and a click sets it back to null.
        /// </summary>
        static CustomDialog _customMessageBox;
        /// <summary>
        /// Value Show returns; it is reset to No before each display, so closing the window without
        /// a button gives No.
        /// </summary>
        static MessageBoxResult _result = MessageBoxResult.No;

        /// <summary>
        /// Private, so dialogs are only created through the static Show methods.
        /// </summary>
        CustomDialog()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(string msg, MessageBoxType type)
        {
            switch (type)
            {
                case MessageBoxType.YesNo:
                    return Show(msg, MessageBoxButton.YesNo, MessageBoxImage.Question);
                case MessageBoxType.YesNoCancel:
                    return Show(msg, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                case MessageBoxType.Information:
                    return Show(msg, MessageBoxButton.OK, MessageBoxImage.Information);
                case MessageBoxType.Error:
                    return Show(msg, MessageBoxButton.OK, MessageBoxImage.Error);
                case MessageBoxType.Warning:
                    return Show(msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                case MessageBoxType.None:
                    return Show(msg, MessageBoxButton.OK, MessageBoxImage.None);
                default:
                    // Values outside the enum return No without showing any dialog.
                    return MessageBoxResult.No;
            }
             
        }
        public static MessageBoxResult Show(string msg,MessageBoxButton button, MessageBoxImage image)
        {
            _customMessageBox = new CustomDialog
            {
                messageText = { Text = msg }
            };
            // Has to follow the assignment above, because it reads the buttons through
            // _customMessageBox.
            SetButtonVisiblity(button);
            _result = MessageBoxResult.No;
            // Blocks until the window closes; by then a button click has stored its result.
            _customMessageBox.ShowDialog();
            return _result;
        }

        private static void SetButtonVisiblity(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    // Hidden keeps each button's layout space, so the visible buttons stay in
                    // fixed positions and are not shifted together.
                    _customMessageBox.buttonRow.Visibility = Visibility.Visible;
                    _customMessageBox.YesButton.Visibility = Visibility.Hidden;
                    _customMessageBox.NoButton.Visibility = Visibility.Hidden;
                    _customMessageBox.CancelButton.Visibility = Visibility.Hidden;
                    _customMessageBox.OkButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.OKCancel:
                    _customMessageBox.buttonRow.Visibility = Visibility.Visible;
                    _customMessageBox.YesButton.Visibility = Visibility.Hidden;
                    _customMessageBox.NoButton.Visibility = Visibility.Hidden;
                    _customMessageBox.CancelButton.Visibility = Visibility.Visible;
                    _customMessageBox.OkButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    _customMessageBox.buttonRow.Visibility = Visibility.Visible;
                    _customMessageBox.YesButton.Visibility = Visibility.Visible;
                    _customMessageBox.NoButton.Visibility = Visibility.Visible;
                    _customMessageBox.CancelButton.Visibility = Visibility.Hidden;
                    _customMessageBox.OkButton.Visibility = Visibility.Hidden;
                    break;
                case MessageBoxButton.YesNoCancel:
                    _customMessageBox.buttonRow.Visibility = Visibility.Visible;
                    _customMessageBox.YesButton.Visibility = Visibility.Visible;
                    _customMessageBox.NoButton.Visibility = Visibility.Visible;
                    _customMessageBox.CancelButton.Visibility = Visibility.Visible;
                    _customMessageBox.OkButton.Visibility = Visibility.Hidden;
                    break;
                default:
                    // Any other button value leaves visibility as the XAML declares it.
                    break;
            }
        }

        /// <summary>
        /// Shared click handler; it tells the buttons apart by reference comparison with sender,
        /// and any other sender yields None.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            if(sender == OkButton)
            {
                _result = MessageBoxResult.OK;
            }
            else if(sender == YesButton)
            {
                _result = MessageBoxResult.Yes;
            }
            else if (sender == NoButton)
            {
                _result = MessageBoxResult.No;
            }
            else if (sender == CancelButton)
            {
                _result = MessageBoxResult.Cancel;
            }
            else
            {
                _result = MessageBoxResult.None;
            }
            // Closing ends ShowDialog in Show, which then returns the _result set above.
            _customMessageBox.Close();
            _customMessageBox = null;
        }
    }
}

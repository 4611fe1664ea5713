// Test stand-ins for the dialogs 006's and 011's view models show, 003's CustomDialog and WPF's
// MessageBox, which can't open on Linux: each notes the message it is shown and gives back Answer,
// as a user clicking that button would.
using System.Collections.Concurrent;

namespace CustomMessageBox
{
    internal enum MessageBoxType { YesNo, YesNoCancel, Information, Error, Warning, None }

    internal static class CustomDialog
    {
        public static System.Windows.MessageBoxResult Show(string msg, MessageBoxType type) => System.Windows.MessageBox.Show(msg, type.ToString());
    }
}

namespace System.Windows
{
    internal enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }

    internal enum MessageBoxResult { None, OK, Cancel, Yes = 6, No }

    internal enum MessageBoxImage { None, Exclamation = 48 }

    internal static class MessageBox
    {
        public static MessageBoxResult Answer = MessageBoxResult.Yes;
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        public static MessageBoxResult Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            Shown.Enqueue(messageBoxText);
            return Answer;
        }
    }
}

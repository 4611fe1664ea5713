// Test stand-ins for the WPF types 011's ModelTransferUtility.cs names besides its message boxes
// (Dialogs.cs), so its view model runs on Linux: the control's base types, what its XAML generates
// (the labels and InitializeComponent), CommandManager (RelayCommand's re-query hook) and the file
// dialogs, which give back Chosen as a user picking that file would (null: Cancel) and note in
// OpenedIn the folder they opened in.
namespace System.Windows
{
    internal class Window
    {
        public void Close() { }
    }
}

namespace System.Windows.Controls
{
    public class UserControl
    {
        public object Parent { get; }
        public object DataContext { get; set; }
    }

    internal class TextBlock
    {
        public string Text { get; set; }
    }

    internal class ListBox
    {
        public Collections.IList SelectedItems { get; } = new Collections.ArrayList();
    }

    internal class ListBoxItem { }

    internal class SelectionChangedEventArgs : EventArgs { }
}

namespace System.Windows.Input
{
    internal static class CommandManager
    {
        public static event EventHandler RequerySuggested { add { } remove { } }
    }
}

namespace Microsoft.Win32
{
    internal class FileDialog
    {
        public static string Chosen;
        public static string OpenedIn;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }

        public bool? ShowDialog()
        {
            OpenedIn = InitialDirectory;
            FileName = Chosen ?? FileName;
            return Chosen != null;
        }
    }

    internal class OpenFileDialog : FileDialog { }

    internal class SaveFileDialog : FileDialog { }
}

namespace ModelTransferUtility
{
    public partial class ModelTransferUtility
    {
        private readonly System.Windows.Controls.TextBlock LeftLabel = new(), RightLabel = new();

        private void InitializeComponent() { }
    }
}

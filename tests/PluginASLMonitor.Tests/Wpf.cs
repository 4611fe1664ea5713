// Test stand-ins for the WPF types the monitor's view model names, so its source runs on Linux:
// the application whose dispatcher runs the chart updates (here at once, on the pipe's thread),
// the message box of the over-pressure warning (counted in Shown, for the tests) and CommandManager
// (RelayCommand's re-query hook).
namespace System.Windows
{
    internal class Application
    {
        public static Application Current { get; } = new Application();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    internal class Dispatcher
    {
        public void BeginInvoke(Action Action) => Action();
    }

    internal static class MessageBox
    {
        public static int Shown;

        public static void Show(string Text, string Caption)
        {
            Interlocked.Increment(ref Shown);
            Console.WriteLine(Caption + ": " + Text);
        }
    }
}

namespace System.Windows.Input
{
    internal static class CommandManager
    {
        public static event EventHandler RequerySuggested { add { } remove { } }
    }
}

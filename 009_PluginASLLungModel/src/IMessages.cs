using System;
using System.Windows;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// Lets the same code report a message through a WPF dialog or the console.
    /// Contract for showing a text message. Each implementation decides how it is displayed.
    /// </summary>
    public interface IMessages
    {
        void ShowMessage(string message);
    }


    class WpfMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }

    class ConsoleMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}

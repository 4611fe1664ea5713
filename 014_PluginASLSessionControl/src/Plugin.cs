/*
 * Exposes the session control to the host as a plugin: Create builds the control in
 * host-environment mode, Content hands that control to the host, and PrepareToClose ends and
 * disconnects the session.
 */
using LaerdalSimulatorAPI;
namespace Plugin_ASLSessionControl
{
    internal class ConsoleMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            global::System.Console.WriteLine(message);
        }
    }
    public class Plugin : IPlugin
    {
        private SessionControl w;
        
        public Plugin()
        {
        }
        public void Create()
        {
            w = new SessionControl(true);
        }
        public void SetupParameters()  {  }

        public object Content { get { return w; } }

        public string DisplayName { get { return Properties.Resources.DisplayName; } }
        
        public void PrepareToClose()
        {
            // Relies on Create having run first, because w is only assigned there.
            w.EndSimulation();
        }
    }
}

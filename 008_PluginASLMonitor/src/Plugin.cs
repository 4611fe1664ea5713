/*
 * Host plugin entry point: Create builds the monitor control, and Content returns it; Content is
 * null if read before Create.
 */
using LaerdalSimulatorAPI;

namespace Plugin_ASLMonitor
{
    public class Plugin : IPlugin
    {
        ASLMonitor w;

        public void Create()
        {
            w = new ASLMonitor(true);
        }
        public void SetupParameters()
        {
        }

        public object Content => w;

        public string DisplayName => Properties.Resources.DisplayName;

        public void PrepareToClose()
        {
        }

    }
}

/*
 * Hosts an ASLEquationOfMotion as plugin content. Create must run first, because Content returns
 * the field, which stays null until then.
 */
using LaerdalSimulatorAPI;

namespace Plugin_ASLEquationOfMotion
{
    public class Plugin : IPlugin
    {
        ASLEquationOfMotion w;

        public void Create()
        {
            w = new ASLEquationOfMotion(true);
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

/*
 * Entry point the host loads through IPlugin. Create builds the LungModel that Content returns, so
 * Content stays null until Create has run. DisplayName comes from resources.
 */
using LaerdalSimulatorAPI;

namespace Plugin_ASLLungModel
{
    public class Plugin : IPlugin
    {
        LungModel w;
        public Plugin()
        {
        }

        public void Create()
        {
            w = new LungModel(true);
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

/*
 * Host plugin entry. Create builds the BreathEffort view that Content returns, so Content is null
 * until Create runs; DisplayName comes from the resources.
 */
using System;

namespace Plugin_ASLBreathEffort
{
    public class Plugin : LaerdalSimulatorAPI.IPlugin
    {

        BreathEffort w;
        public void Create()
        {
            w = new BreathEffort(true);
        }

        public void SetupParameters()
        {

        }

        public Object Content
        {
            get
            {
                return w;
            }
        }

        public string DisplayName
        {
            get
            {
                return Properties.Resources.DisplayName;
            }
        }
        public void PrepareToClose()
        {

        }
    }
}

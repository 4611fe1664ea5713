/*
 * Passes vitals-monitor requests to a TruMonitorControl: updating or initialising its connection
 * settings and sending an image file by name. The constructor stores its collaborators in static
 * fields, so every instance uses the ones from the latest constructor call.
 */
using System.Threading.Tasks;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Peripheral;

namespace AltaLor.SDK.Vitals
{
    public class VitalsHandler
    {
        public static PeripheralHandler peripheralControl;
        public static ASLControl asLControl;
        public static TruMonitorControl _vitalsControl;

        public VitalsHandler(PeripheralHandler peripheralHandler, ASLControl aSLControl, TruMonitorControl truMonitorControl)
        {
            peripheralControl = peripheralHandler;
            asLControl = aSLControl;
            _vitalsControl = truMonitorControl;
        }

        public void UpdateConnectionSettings(bool useDefaultDiscoveryIn, string pmIpAddressIn, string pmPortNumberIn)
        {
            // With default discovery on, the given IP and port are ignored and null is passed for
            // both. Otherwise they are passed in port-then-IP order.
            if (useDefaultDiscoveryIn)
            {
                _vitalsControl.ConnectionSettings.UpdateSettings(useDefaultDiscoveryIn, null, null);
                return;
            }

            _vitalsControl.ConnectionSettings.UpdateSettings(useDefaultDiscoveryIn, pmPortNumberIn, pmIpAddressIn);
        }

        public async Task<bool> SendTempImage(string fileName)
        {
            var result = await _vitalsControl.SendTempImage(fileName);
            return result;
        }
        public async Task InitConnectionSettings()
        {           
            _vitalsControl.InitConnectionSettings();
        }
    }
}

using Xunit;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;

namespace SdkPeripheral.Tests;

public class TruMonitorControlTests
{
    [Fact]
    public void A_virtual_ventilator_that_connects_is_reported_connected()
    {
        using var recorder = new Recorder();
        string device = ASLControl.Device;
        ASLControl.Device = "Standalone";
        try
        {
            PeripheralHelper.VentMonitorConnected = true;
            Assert.True((bool)recorder.Last("SendVentConnectionStatus").Data);
        }
        finally
        {
            PeripheralHelper.VentMonitorConnected = false;
            ASLControl.Device = device;
        }
    }
}

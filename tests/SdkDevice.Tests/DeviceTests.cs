/*
 * Checks that a Device whose port path does not exist fails every Connect, rather than counting an
 * earlier failed attempt as connected.
 */
using AltaLor.SDK.Devices;
using Xunit;

namespace SdkDevice.Tests
{
    [Collection("SDK statics")]
    public class DeviceTests
    {
        [Fact]
        public void A_connect_that_failed_to_open_the_port_is_tried_again_not_reported_as_connected()
        {
            var address = Device.DeviceAddress;
            try
            {
                var device = new Device(null, "/nonexistent/ttyASL");
                Assert.False(device.Connect());
                Assert.False(device.Connect());
            }
            finally
            {
                // DeviceAddress is static, so it is put back for the tests that follow.
                Device.DeviceAddress = address;
            }
        }
    }
}

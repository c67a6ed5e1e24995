/*
 * Checks that a NetworkConfiguration built without arguments keeps the access-point security and
 * the Wi-Fi association itself, and has no adapters. It also checks that one built around another
 * reads those values through and writes new ones into the wrapped object.
 */
using Com.HP.App.Device.DeviceSettings;
using Xunit;

namespace HPTests.HPDevice
{
    public class NetworkConfigurationTests
    {
        [Fact]
        public void SettingsAreKeptUntilAConfigurationIsWrappedThenGoToIt()
        {
            NetworkConfiguration queued = new NetworkConfiguration();
            WiFiNetworkArchitecture network = new WiFiNetworkArchitecture { AccessPointSSID = "Office" };
            queued.SetAccessPointSecurity("pass phrase");
            queued.SetWifiNetworkAssociation = network;
            // Setting a pass phrase also turns access-point security on.
            Assert.True(queued.GetAccessPointSecurity());
            Assert.Equal("pass phrase", queued.GetAccessPointSecurityPassPhrase());
            Assert.Same(network, queued.SetWifiNetworkAssociation);
            Assert.Null(queued.GetAdapters());

            NetworkConfiguration wrapper = new NetworkConfiguration(queued);
            Assert.Equal("pass phrase", wrapper.GetAccessPointSecurityPassPhrase());
            Assert.Same(network, wrapper.SetWifiNetworkAssociation);
            wrapper.SetAccessPointSecurity("new phrase");
            // The wrapper's setter changes the wrapped configuration, not a copy.
            Assert.Equal("new phrase", queued.GetAccessPointSecurityPassPhrase());
        }
    }
}

/*
 * Checks that device discovery maps a MAC address to the IPv4 and IPv6 addresses in a devices
 * file, and that an HTTP communication re-targets itself through that lookup. The constructor
 * writes a two-line file into a temporary folder and points DISCOVERY_DEVICES_FILE at it. xUnit
 * builds a new instance for every test, so each test gets a fresh file. Dispose releases the
 * folder. The second line gives "-" for IPv4, so that MAC has only an IPv6 address.
 */
using System;
using System.Collections.Generic;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.Discovery;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;
using Xunit;

namespace HPTests.HPDevice
{
    /// <summary>Through the discovery SDK stand-in, whose devices come from DISCOVERY_DEVICES_FILE.</summary>
    public class DeviceDiscoveryTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();
        /// <summary>
        /// Field initializers run before the constructor body, so this object exists before
        /// DISCOVERY_DEVICES_FILE is set. The lookups in the tests happen after it is set.
        /// </summary>
        private readonly DeviceDiscovery _discovery = new DeviceDiscovery(new RBacabodMarshaller(), new HPLogger(false));

        public DeviceDiscoveryTests()
        {
            Environment.SetEnvironmentVariable("DISCOVERY_DEVICES_FILE",
                _folder.Write("devices.txt", "00:11:22:33:44:55 127.0.0.1 ::1 fe80::1\nAA-BB-CC-DD-EE-FF - fe80::2\n"));
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void AddressesOfAMacInEachForm()
        {
            // Dashed, colon and bare forms of one MAC must all match the file's first line, which
            // is written with colons.
            foreach (string mac in new[] { "00-11-22-33-44-55", "00:11:22:33:44:55", "001122334455" })
            {
                Assert.Equal("127.0.0.1", _discovery.GetIPv4Address(mac));
                Assert.Equal("::1", _discovery.GetIPv6Address(mac));
                // When a MAC has both kinds of address, GetIPAddress is expected to give the IPv4
                // one.
                Assert.Equal("127.0.0.1", _discovery.GetIPAddress(mac));
            }
            // Without an IPv4 address, the IPv6 one.
            Assert.Null(_discovery.GetIPv4Address("aa-bb-cc-dd-ee-ff"));
            // The query is lowercase while the file holds AA-BB-CC-DD-EE-FF, so matching is
            // expected to ignore case.
            Assert.Equal("fe80::2", _discovery.GetIPAddress("aa-bb-cc-dd-ee-ff"));
        }

        [Fact]
        public void InvalidOrUnknownMacGivesNull()
        {
            // Text that is not a MAC, a MAC of only three octets, and a well-formed MAC absent
            // from the file all give null rather than throwing.
            Assert.Null(_discovery.GetIPAddress("not a mac"));
            Assert.Null(_discovery.GetIPv4Address("00:11:22"));
            Assert.Null(_discovery.GetIPv6Address("FF-FF-FF-FF-FF-FF"));
            Assert.Null(_discovery.GetIPAddress("FF:FF:FF:FF:FF:FF"));
        }

        [Fact]
        public void DiscoverDeviceMovesTheCommunicationToTheAddressOfItsMac()
        {
            using (TestHttpServer device = new TestHttpServer())
            {
                device.Pages["/a"] = "A";
                HttpWebCommunication communication = HttpWebCommunicationTests.Communication(device.Port);
                // The test server does not answer on this address, so the first request fails with
                // response code "904".
                communication.AddressList = new List<string> { "127.0.0.2" };
                communication.MacAddress = "00-11-22-33-44-55";
                Assert.Equal("904", communication.HttpGetRequest(new HttpRequest("/a"), false).ResponseCode);

                // DiscoverDevice looks up MacAddress and replaces AddressList with the found IPv4
                // address, 127.0.0.1. After that, the same request reaches the server.
                Assert.True(communication.DiscoverDevice());

                Assert.Equal(new List<string> { "127.0.0.1" }, communication.AddressList);
                Assert.Equal("A", communication.HttpGetRequest(new HttpRequest("/a"), false).Body);
            }
        }
    }
}

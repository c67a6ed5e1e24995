using Com.HP.App.Device.Communication;
using Com.HP.App.Device.DeviceSearch;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;
using Xunit;

namespace HPTests.HPDevice
{
    /// <summary>The device's web servers on 127.0.0.1: LEDM on 8080, the WS* page on 443, PLS-XML on 80.</summary>
    public class GetDeviceByAddressTests
    {
        /// <summary>
        /// One adapter whose HardwareAddress the tests expect to see as the communication's
        /// MacAddress.
        /// </summary>
        private const string Adapters = "<Adapters><Adapter><HardwareAddress>00-11-22-33-44-66</HardwareAddress></Adapter></Adapters>";

        /// <summary>
        /// Public and static so that UsbChannelTests can reuse it. The logger is shared, while each
        /// consumer gets its own RegistryImpl.
        /// </summary>
        public static LocalDevices Local()
        {
            ILogger logger = new HPLogger(false);
            return new LocalDevices(logger, new RegistryImpl(null), new DeviceInstanceList(logger, new RegistryImpl(null)));
        }

        [Fact]
        public void LedmDeviceAnswersItsDiscoveryTreeOn8080()
        {
            using (TestHttpServer ledm = new TestHttpServer(8080))
            {
                ledm.Pages["/DevMgmt/DiscoveryTree.xml"] = "<DiscoveryTree/>";
                ledm.Pages["/IoMgmt/Adapters"] = Adapters;

                // Only the discovery tree on 8080 is served here, so detection must settle on port
                // 8080.
                IHttpCommunication communication = Local().GetDeviceByAddress("127.0.0.1").HttpCommunication;

                Assert.Equal(8080, communication.TcpPort);
                Assert.Equal("00-11-22-33-44-66", communication.MacAddress);
            }
        }

        [Fact]
        public void WsStarDeviceAnswersItsPageOverHttps()
        {
            using (TestHttpServer wsStar = new TestHttpServer(443, true))
            {
                wsStar.Pages["/jd_diag.htm"] = "<html/>";

                IHPDevice device = Local().GetDeviceByAddressNoDns("127.0.0.1");

                Assert.NotNull(device);
                // The test server records a request as method, path and body, so a GET with no
                // body is recorded as "GET /jd_diag.htm " with a trailing space.
                Assert.Contains("GET /jd_diag.htm ", wsStar.Requests);
            }
        }

        [Fact]
        public void PlsXmlDeviceAnswersOn80()
        {
            using (TestHttpServer plsXml = new TestHttpServer(80))
            {
                plsXml.Pages["/hp/device/product_information.xml"] = "<ProductInformation/>";
                plsXml.Pages["/IoMgmt/Adapters"] = Adapters;

                IHttpCommunication communication = Local().GetDeviceByAddressNoDns("127.0.0.1").HttpCommunication;

                Assert.Equal(80, communication.TcpPort);
                Assert.Equal("00-11-22-33-44-66", communication.MacAddress);
            }
        }

        [Fact]
        public void AddressThatNothingAnswersThrowsWithTheResponse()
        {
            LocalDevices local = Local();

            // Nothing listens on any port here, so the failure carries a response whose code is
            // "904".
            HttpCommunicationException error = Assert.Throws<HttpCommunicationException>(() => local.GetDeviceByAddress("127.0.0.1"));
            Assert.Equal("904", error.Response.ResponseCode);
            // The no-DNS variant reports the same failure as null instead of throwing.
            Assert.Null(local.GetDeviceByAddressNoDns("127.0.0.1"));
        }
    }
}

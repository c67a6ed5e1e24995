/*
 * Tests USB communication over channel streams, whose opened port is expected to reach the test
 * HTTP server named by CHANNEL_PORT. Each test gets its own server serving /a and the discovery
 * tree. Usb() builds the communication over a composite stream. The cases are request and
 * connection counts, the exclusive lock, finding a USB device by spooler port, raw reads on three
 * stream kinds, and a port with no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.DeviceSearch;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;
using Xunit;

namespace HPTests.HPDevice
{
    /// <summary>Through the channel stand-ins: an opened port is a connection to 127.0.0.1:CHANNEL_PORT.</summary>
    public class UsbChannelTests : IDisposable
    {
        private readonly ILogger _logger = new HPLogger(false);
        private readonly TestHttpServer _device = new TestHttpServer();

        public UsbChannelTests()
        {
            _device.Pages["/a"] = "A";
            _device.Pages["/DevMgmt/DiscoveryTree.xml"] = "<DiscoveryTree/>";
            // The variable is process-wide and is rewritten for every test, since each test
            // instance has a new server on a new port.
            Environment.SetEnvironmentVariable("CHANNEL_PORT", _device.Port.ToString());
        }

        public void Dispose()
        {
            _device.Dispose();
        }

        /// <summary>Put together as LocalDevices does for a USB device.</summary>
        private HttpCompUSBCommunication Usb()
        {
            return new HttpCompUSBCommunication(_logger, new CompositeStream(_logger, new USBCompStreamsInterface(_logger)), new HttpProxy(_logger))
            {
                ConnectionType = DeviceConnectionType.USB,
                PortName = "USB001"
            };
        }

        [Fact]
        public void HttpOverTheCompositeChannelReachesTheDevice()
        {
            HttpCompUSBCommunication usb = Usb();

            Assert.Equal("A", usb.HttpGetRequest(new HttpRequest("/a"), false).Body);
            // The POST leaves "posted" at /b on the server, and the later GET of /b returns it.
            Assert.Equal("200", usb.HttpPostRequest(new HttpRequest("/b", "posted"), false).ResponseCode);
            Assert.Equal(new[] { "A", "posted" }, usb.MultipleHttpGetRequests(
                new List<HttpRequest> { new HttpRequest("/a"), new HttpRequest("/b") }, false).Select(r => r.Body));
            // Three connections: one for the GET, one for the POST, and one shared by both GETs of
            // the multiple call.
            Assert.Equal(3, _device.Connections);
        }

        [Fact]
        public void ExclusiveLockAdmitsOnlyItsKey()
        {
            HttpCompUSBCommunication usb = Usb();
            HttpCompUSBCommunication other = Usb();

            // Taking the lock adds a bracketed key to PortName. Requests carry that key, and any
            // other communication on the port is refused.
            Assert.True(usb.SetExclusiveUSBLock(60000));
            Assert.StartsWith("USB001[", usb.PortName);
            Assert.False(other.SetExclusiveUSBLock(60000));
            // Without the lock, a release fails instead of freeing someone else's.
            Assert.False(other.ReleaseExclusiveUSBLock());
            Assert.Equal("A", usb.HttpGetRequest(new HttpRequest("/a"), false).Body);

            // Release restores the plain port name, after which the other communication can lock.
            Assert.True(usb.ReleaseExclusiveUSBLock());
            Assert.Equal("USB001", usb.PortName);
            Assert.True(other.SetExclusiveUSBLock(60000));
            Assert.True(other.ReleaseExclusiveUSBLock());
        }

        [Fact]
        public void SpoolerPortThatAnswersGivesAUsbDevice()
        {
            LocalDevices local = GetDeviceByAddressTests.Local();

            // Looking a port up by spooler name probes the discovery tree over the channel before
            // returning a USB communication.
            IHttpCommunication communication = local.GetDeviceBySpoolerPortName("USB001").HttpCommunication;

            Assert.IsType<HttpCompUSBCommunication>(communication);
            Assert.Equal("USB001", communication.PortName);
            Assert.Contains("GET /DevMgmt/DiscoveryTree.xml ", _device.Requests);
        }

        [Fact]
        public void ChannelStreamsAreOpenTogetherAndEachWritesReadsToTheEndAndCloses()
        {
            // The server closes after responding, so Read gives -1 once the body has been read.
            _device.CloseAfterResponse = true;
            HPStream[] streams = { new CompositeStream(_logger, new USBCompStreamsInterface(_logger)), new CompositeStream64(_logger), new Dot4Stream(_logger, 1, "PRINT", true) };
            // All three streams are opened before any is used, checking that they can be open
            // together on one port.
            Assert.All(streams, stream => Assert.True(stream.OpenConnection("USB001", -1)));
            foreach (HPStream stream in streams)
            {
                byte[] request = Encoding.ASCII.GetBytes("GET /a HTTP/1.1\r\nHost: device\r\n\r\n");
                stream.Write(request, 0, request.Length);
                string answer = "";
                byte[] buffer = new byte[256];
                // Reads until the headers end and the body "A" arrives. Each read must return
                // data.
                while (!answer.EndsWith("\r\n\r\nA"))
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    Assert.True(read > 0);
                    answer += Encoding.ASCII.GetString(buffer, 0, read);
                }
                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Equal(-1, stream.Read());
                stream.Close();
            }
        }

        [Fact]
        public void PortThatNothingAnswersDoesNotOpen()
        {
            // With the server disposed, CHANNEL_PORT names a port with nothing listening.
            _device.Dispose();

            Assert.False(new CompositeStream(_logger, new USBCompStreamsInterface(_logger)).OpenConnection("USB001", -1));
            Assert.False(new CompositeStream64(_logger).OpenConnection("USB001", -1));
            Assert.False(new Dot4Stream(_logger, 1, "PRINT", true).OpenConnection("DOT4_001", -1));
        }
    }
}

/*
 * Exercises HttpWebCommunication against a local test HTTP server. The cases are each HTTP verb,
 * several GETs on one connection, moving to HTTPS on a 301, reopening after the server closes,
 * byte-wise reads on TCP and TLS streams, and a port with no listener. Communication(port) wires
 * the same parts LocalDevices uses, and DeviceDiscoveryTests reuses it. The server records
 * requests as method, path and body, counts connections, and can close after every response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.Discovery;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;
using Xunit;

namespace HPTests.HPDevice
{
    public class HttpWebCommunicationTests
    {
        /// <summary>Put together as LocalDevices does for a network device.</summary>
        public static HttpWebCommunication Communication(int port)
        {
            ILogger logger = new HPLogger(false);
            // The TcpStream is built with 8080, yet the tests expect requests to reach the server
            // on TcpPort, set below.
            return new HttpWebCommunication(logger, new DeviceDiscovery(new RBacabodMarshaller(), logger), new TlsStream(logger),
                new TcpStream(logger, 8080), new HttpProxy(logger))
            {
                ConnectionType = DeviceConnectionType.Network,
                AddressList = new List<string> { "127.0.0.1" },
                TcpPort = port
            };
        }

        [Fact]
        public void EachMethodReachesTheDevice()
        {
            using (TestHttpServer device = new TestHttpServer())
            {
                device.Pages["/DevMgmt/ProductConfigDyn.xml"] = "<ProductConfigDyn/>";
                HttpWebCommunication communication = Communication(device.Port);

                HttpResponse get = communication.HttpGetRequest(new HttpRequest("/DevMgmt/ProductConfigDyn.xml"), false);
                Assert.Equal("200", get.ResponseCode);
                Assert.Equal("<ProductConfigDyn/>", get.Body);
                Assert.Equal("200", communication.HttpPutRequest(new HttpRequest("/Settings.xml", "<Job>Gr\u00fc\u00dfe</Job>", HttpRequest.MethodFilter.Put), false).ResponseCode);
                Assert.Equal("200", communication.HttpPostRequest(new HttpRequest("/Jobs", "<Job/>"), false).ResponseCode);
                Assert.Equal("200", communication.HttpDeleteRequest(new HttpRequest("/Settings.xml", HttpRequest.MethodFilter.Delete), false).ResponseCode);
                // After the DELETE, a GET of /Settings.xml answers 404.
                Assert.Equal("404", communication.HttpGetRequest(new HttpRequest("/Settings.xml"), false).ResponseCode);
                // Skip(1) drops the first GET. The PUT body with non-ASCII characters must arrive
                // unchanged.
                Assert.Equal(new[] { "PUT /Settings.xml <Job>Gr\u00fc\u00dfe</Job>", "POST /Jobs <Job/>", "DELETE /Settings.xml " }, device.Requests.Skip(1).Take(3));
            }
        }

        [Fact]
        public void SeveralGetsShareOneConnection()
        {
            using (TestHttpServer device = new TestHttpServer())
            {
                device.Pages["/a"] = "A";
                device.Pages["/b"] = "B";

                List<HttpResponse> responses = Communication(device.Port).MultipleHttpGetRequests(
                    new List<HttpRequest> { new HttpRequest("/a"), new HttpRequest("/b"), new HttpRequest("/a") }, false);

                Assert.Equal(new[] { "A", "B", "A" }, responses.Select(r => r.Body));
                // Three requests and one connection, so the multiple-GET path keeps the connection
                // open between requests.
                Assert.Equal(1, device.Connections);
            }
        }

        [Fact]
        public void MovedPermanentlySendsTheRequestsOverHttps()
        {
            using (TestHttpServer http = new TestHttpServer())
            using (TestHttpServer https = new TestHttpServer(443, true))
            {
                // The server answers 301 for this path instead of serving it.
                http.Moved.Add("/page");
                https.Pages["/page"] = "secure";
                HttpWebCommunication communication = Communication(http.Port);

                // After the 301, the request is resent to the HTTPS server on 443, and later
                // single and multiple calls keep reaching it there.
                Assert.Equal("secure", communication.HttpGetRequest(new HttpRequest("/page"), false).Body);
                Assert.Equal(new[] { "secure", "secure" }, communication.MultipleHttpGetRequests(
                    new List<HttpRequest> { new HttpRequest("/page"), new HttpRequest("/page") }, false).Select(r => r.Body));

                // With the HTTPS server also answering 301, no further move is followed. Both
                // methods return the 301 itself.
                https.Moved.Add("/page");
                Assert.Equal("301", communication.HttpGetRequest(new HttpRequest("/page"), false).ResponseCode);
                Assert.Equal(new[] { "301" }, communication.MultipleHttpGetRequests(new List<HttpRequest> { new HttpRequest("/page") }, false).Select(r => r.ResponseCode));
            }
        }

        [Fact]
        public void ConnectionTheDeviceClosedIsReopened()
        {
            using (TestHttpServer device = new TestHttpServer())
            {
                device.Pages["/a"] = "A";
                device.Pages["/c"] = "C";
                device.CloseAfterResponse = true;

                List<HttpResponse> responses = Communication(device.Port).MultipleHttpGetRequests(
                    new List<HttpRequest> { new HttpRequest("/a"), new HttpRequest("/b"), new HttpRequest("/c") }, false);

                // Every response is followed by a close, so each of the three requests needs its
                // own connection. The 404 for /b in the middle does not stop the remaining
                // request.
                Assert.Equal(3, device.Connections);
                Assert.Equal(new[] { "200", "404", "200" }, responses.Select(r => r.ResponseCode));
                Assert.Equal("C", responses.Last().Body);
            }
        }

        [Fact]
        public void ByteReadsEndWithMinusOneOnceTheDeviceCloses()
        {
            ILogger logger = new HPLogger(false);
            using (TestHttpServer http = new TestHttpServer(8080) { CloseAfterResponse = true })
            using (TestHttpServer https = new TestHttpServer(443, true) { CloseAfterResponse = true })
            {
                // Each stream reaches one of the two servers, and both servers close after
                // responding.
                foreach (HPStream stream in new HPStream[] { new TcpStream(logger, 8080), new TlsStream(logger) })
                {
                    Assert.True(stream.OpenConnection("127.0.0.1", 5000));
                    byte[] request = Encoding.ASCII.GetBytes("GET /a HTTP/1.1\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    StringBuilder answer = new StringBuilder();
                    // Read returns -1 once the server closes. The 100-character cap stops the loop
                    // if that never happens.
                    for (int b = stream.Read(); b != -1 && answer.Length < 100; b = stream.Read())
                    {
                        answer.Append((char)b);
                    }
                    // /a is not served by either server, so both return the same 404 with an empty
                    // body.
                    Assert.Equal("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n", answer.ToString());
                }
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerGives904()
        {
            int port;
            // Starting and disposing a server gives a port that was free and now has no listener.
            using (TestHttpServer stopped = new TestHttpServer())
            {
                port = stopped.Port;
            }

            Assert.Equal("904", Communication(port).HttpGetRequest(new HttpRequest("/a"), false).ResponseCode);
            // A single request reports the failure as response code "904", while the
            // multiple-request call returns null instead of a list.
            Assert.Null(Communication(port).MultipleHttpGetRequests(new List<HttpRequest> { new HttpRequest("/a") }, false));
        }
    }
}

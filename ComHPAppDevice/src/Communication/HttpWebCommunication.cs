using Com.HP.App.Device.Discovery;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.HP.App.Device.Communication
{
    /// <summary>
    /// Provides a wrapper around various http protocols.
    /// </summary>
    public class HttpWebCommunication : IHttpCommunication
    {
        private ILogger m_logger;
        private IDeviceDiscovery m_deviceDiscovery;
        private IHttpProxy m_httpProxy;
        private TlsStream m_tlsStream;
        private TcpStream m_tcpStream;


        public HttpWebCommunication(ILogger logger, IDeviceDiscovery deviceDiscovery, TlsStream tlsStream, TcpStream tcpStream, IHttpProxy httpProxy)
        {
            this.m_logger = logger;
            this.m_deviceDiscovery = deviceDiscovery;
            this.m_tlsStream = tlsStream;
            this.m_tcpStream = tcpStream;
            this.m_httpProxy = httpProxy;
        }

        /// <summary>
        /// Performs a list of HTTP requests as if they were to one URL.
        /// </summary>
        /// <param name="requests">A list of the HTTP requests.</param>
        /// <param name="secure">True to communicate securely (TLS).</param>
        /// <returns>A list of HTTP responses.</returns>
        public override List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            return InternalMultipleHttpGetRequests(requests, secure);
        }

        /// <summary>
        /// Performs an HTTP GET request.
        /// </summary>
        /// <param name="request">Information about the HTTP request.</param>
        /// <param name="secure">True to communicate securely (TLS).</param>
        /// <returns>The HTTP response.</returns>
        public override HttpResponse HttpGetRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request, secure);
        }

        /// <summary>
        /// Performs an HTTP POST request.
        /// </summary>
        /// <param name="request">Information about the HTTP request.</param>
        /// <param name="secure">True to communicate securely (TLS).</param>
        /// <returns>The HTTP response.</returns>
        public override HttpResponse HttpPostRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request, secure);
        }

        /// <summary>
        /// Performs an HTTP PUT request.
        /// </summary>
        /// <param name="request">Information about the HTTP request.</param>
        /// <param name="secure">True to communicate securely (TLS).</param>
        /// <returns>The HTTP response.</returns>
        public override HttpResponse HttpPutRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request, secure);
        }

        /// <summary>
        /// Performs an HTTP DELETE request.
        /// </summary>
        /// <param name="request">Information about the HTTP request.</param>
        /// <param name="secure">True to communicate securely (TLS).</param>
        /// <returns>The HTTP response.</returns>
        public override HttpResponse HttpDeleteRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request, secure);
        }

        /// <summary>
        /// Set Device Exclusive USB Lock
        /// </summary>
        /// <param name="duration">Lock Duration in seconds</param>
        /// <returns>True if successful.</returns> Needed for USB backword compatibility.
        public override bool SetExclusiveUSBLock(UInt64 duration)
        {
            //Not Needed on Web.
            return true;
        }

        /// <summary>
        /// Release Device Exclusive USB Lock
        /// </summary>
        /// <returns>True if successful.</returns> Needed for USB backword compatibility.
        public override bool ReleaseExclusiveUSBLock()
        {
            //Not Needed on Web.
            return true;
        }

        /// <summary>
        /// Discover the web device using MAC address.
        /// </summary>
        public bool DiscoverDevice()
        {
            bool discovered = false;
            if (this.MacAddress != null)
            {
                try
                {
                    string ipAddress = this.m_deviceDiscovery.GetIPAddress(this.MacAddress);
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        this.AddressList = new List<string>();
                        this.AddressList.Add(ipAddress);
                        this.Address = ipAddress;
                        discovered = true;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.LogError(string.Format("Exception discoverying device: {0}", ex.Message), LogMessageType.Error);
                }
            }
            return discovered;
        }

        /// <summary>
        /// Gets or sets a string (may be an IPv4 or IPv6 version) which is the IP address of the device we want to communicate with.
        /// </summary>
        public string Address { get; set; }

        // Performs multiple http get requests 
        private List<HttpResponse> InternalMultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            if (requests != null && requests.Count > 0)
            {
                Stream ioStream;
                HttpResponse response = OpenConnection(out ioStream, requests[0].ConnectionTimeout, secure);
                if (response.ResponseCode.Equals("200") && ioStream != null)
                {
                    List<HttpResponse> responses = new List<HttpResponse>(requests.Count);
                    foreach (HttpRequest request in requests)
                    {
                        response = HandleHttpRequest(request, ioStream);

                        // If we encounter an https redirect response, quick out of the loop.
                        if (!secure && IsResponseHttpsRedirect(response.ResponseCode))
                        {
                            m_logger.LogInfo("Need to redirect to HTTPS", LogMessageType.Information);
                            break;
                        }

                        if (response.IsConnectionClosed)
                        {
                            // If we encounter a response completed with the connection being closed
                            // but do not have a response code, assume it is because the printer closed
                            // the connection normally.
                            ioStream.Close();
                            response = OpenConnection(out ioStream, requests[0].ConnectionTimeout, secure);
                            if (response.ResponseCode.Equals("904"))
                            {
                                m_logger.LogInfo("Connection closed making multiple requests and cannot re-open", LogMessageType.Information);
                                return null;
                            }

                            m_logger.LogInfo("Connection closed making multiple requests; re-opened", LogMessageType.Information);
                            response = HandleHttpRequest(request, ioStream);
                            responses.Add(response);
                        }
                        else
                        {
                            responses.Add(response);
                        }
                    }

                    ioStream.Close();
                    if (!secure && IsResponseHttpsRedirect(response.ResponseCode))
                    {
                        m_logger.LogInfo("Opening HTTPS connection", LogMessageType.Information);
                        responses = this.InternalMultipleHttpGetRequests(requests, true);
                    }

                    return responses;
                }
            }

            return null;
        }

        // Handles an HTTP request, opening and closing the connection automatically.
        private HttpResponse HandleHttpRequest(HttpRequest request, bool secure)
        {
            Stream ioStream;
            HttpResponse response = OpenConnection(out ioStream, request.ConnectionTimeout, secure);

            if (response.ResponseCode.Equals("200") && ioStream != null)
            {
                using (ioStream)
                {
                    HttpProxyReturnValue proxyResponse = this.m_httpProxy.DoRequest(ioStream, request.Request);
                    if (proxyResponse == HttpProxyReturnValue.Success ||
                        proxyResponse == HttpProxyReturnValue.SuccessClose)
                    {
                        response = this.m_httpProxy.Response;
                    }
                    else
                    {
                        response = new HttpResponse("904");
                    }
                }

                if (!secure && IsResponseHttpsRedirect(response.ResponseCode))
                {
                    m_logger.LogInfo("Opening HTTPS connection", LogMessageType.Information);
                    response = this.HandleHttpRequest(request, true);
                }
            }

            return response;
        }

        // Handles an HTTP request using the connection passed in. Note that we require this
        // method so that InternalMultipleHttpGetRequests() can make multiple requests on the same
        // connection.
        private HttpResponse HandleHttpRequest(HttpRequest request, Stream connectionStream)
        {
            HttpResponse response = null;

            if (connectionStream != null)
            {
                HttpProxyReturnValue proxyResponse = this.m_httpProxy.DoRequest(connectionStream, request.Request);
                if (proxyResponse == HttpProxyReturnValue.Success ||
                    proxyResponse == HttpProxyReturnValue.SuccessClose)
                {
                    response = this.m_httpProxy.Response;
                }
                else
                {
                    response = new HttpResponse("904");
                }
            }

            return response;
        }

        /// <summary>
        /// Returns true if this response code requests we redirect to HTTPS.
        /// </summary>
        /// <param name="responseCode"></param>
        /// <returns>True if this response code should be handled as an HTTPS redirect.</returns>
        private bool IsResponseHttpsRedirect(string responseCode)
        {
            return responseCode.Equals("301") || responseCode.Equals("307");
        }

        // Opens and attempts a connection.  Returns the IO stream as an output parameter.
        private HttpResponse OpenConnection(out Stream ioStream, int connectionTimeout, bool secure)
        {
            ioStream = null;

            // Store the IP address for this class
            // rather than have the caller have to capture the IP address from a discovery event.
            if (this.Address == null)  // new device
            {
                if (this.IsAddressListEmptyOrNull(this.AddressList))
                {
                    return new HttpResponse("904");
                }

                this.Address = this.GetIpAddress(this.AddressList);
            }

            int connectionTimeoutToUse = -1;
            if (connectionTimeout != 0)
            {
                connectionTimeoutToUse = connectionTimeout;
            }

            int portNum = 80;
            if (this.TcpPort != 0)
            {
                portNum = this.TcpPort;
            }

            bool connected = false;
            if (secure)
            {
                connected = this.m_tlsStream.OpenConnection(this.Address, connectionTimeoutToUse);
                ioStream = m_tlsStream;
            }
            else
            {
                m_tcpStream.PortNumber = portNum;
                connected = this.m_tcpStream.OpenConnection(this.Address, connectionTimeoutToUse);
                ioStream = m_tcpStream;
            }
            if (connected)
            {
                return new HttpResponse("200");
            }

            m_logger.LogError("Network I/O problem, could not connect!", LogMessageType.Error);
            return new HttpResponse("904");
        }

        // Returns an IP address, trying to use IPv4 addresses instead of IPv6 addresses.
        private string GetIpAddress(List<String> ipAddrs)
        {
            if (IsAddressListEmptyOrNull(ipAddrs))
                return null;
            else
            {
                // There is a chance that at least one of these is an IPv4 address.  Look for it.
                string ipv4Address = ipAddrs.Find(x => x.Contains(".") && !x.Equals("127.0.0.1"));
                if (ipv4Address == null)
                {
                    ipv4Address = ipAddrs[0];
                }
                return ipv4Address;
            }
        }

        private bool IsAddressListEmptyOrNull(List<String> addrs)
        {
            if (addrs == null || addrs.Count == 0 || addrs[0] == null)
                return true;
            else
                return false;
        }
    }
}

namespace Com.HP.App.Device.Communication
{
    using System.Collections.Generic;
    using Com.HP.App.Device.HPHTTPProxy;

    /// <summary>
    /// How a device is connected.
    /// </summary>
    public enum DeviceConnectionType
    {
        Network,
        USB,
        WSD
    }

    /// <summary>
    /// HTTP communication with one device, over the network, USB or a simulator.
    /// </summary>
    public abstract class IHttpCommunication
    {
        public abstract List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure);

        public abstract HttpResponse HttpGetRequest(HttpRequest request, bool secure);

        public abstract HttpResponse HttpPostRequest(HttpRequest request, bool secure);

        public abstract HttpResponse HttpPutRequest(HttpRequest request, bool secure);

        public abstract HttpResponse HttpDeleteRequest(HttpRequest request, bool secure);

        public abstract bool SetExclusiveUSBLock(ulong duration);

        public abstract bool ReleaseExclusiveUSBLock();

        public DeviceConnectionType ConnectionType { get; set; }

        /// <summary>Print queue port name of the device.</summary>
        public string PortName { get; set; }

        /// <summary>Network addresses (IPv4, IPv6 or host names) of the device.</summary>
        public List<string> AddressList { get; set; }

        public string MacAddress { get; set; }

        /// <summary>TCP port of plain HTTP; 0 means port 80.</summary>
        public int TcpPort { get; set; }

        public string PrintQueueDriverName { get; set; }

        public string PrintQueueFriendlyName { get; set; }
    }
}

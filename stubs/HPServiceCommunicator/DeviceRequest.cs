// Stand-in for the device service's client library: the request and response of one HTTP exchange with a device.
namespace HPServiceCommunicator
{
    /// <summary>
    /// A request for a device: the path on the device, and the body of a PUT or POST.
    /// </summary>
    public class DeviceRequest
    {
        public string Uri;
        public string Body;
        public string ContentType;
    }

    /// <summary>
    /// The device's answer: the HTTP status code and the body.
    /// </summary>
    public class DeviceResponse
    {
        public int StatusCode;
        public string Body;
    }
}

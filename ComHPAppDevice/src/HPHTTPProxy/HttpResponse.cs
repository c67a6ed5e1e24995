using System.Collections;

namespace Com.HP.App.Device.HPHTTPProxy
{
    /// <summary>
    /// A device's answer to an HttpRequest. The code is the HTTP status ("200", "404", ...), or
    /// "904" where the device could not be reached.
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse(string responseCode)
        {
            ResponseCode = responseCode;
            Headers = new Hashtable();
        }

        public string ResponseCode { get; private set; }

        /// <summary>Header values by upper-case header name.</summary>
        public Hashtable Headers { get; private set; }

        public string Body { get; set; }

        /// <summary>True where the connection ended before the device answered.</summary>
        public bool IsConnectionClosed { get; set; }
    }
}

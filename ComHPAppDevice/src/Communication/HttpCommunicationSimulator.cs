namespace Com.HP.App.Device.Communication
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Com.HP.App.Device.HPHTTPProxy;

    /// <summary>
    /// Communication with a simulated device. The device is the folder, under the working folder,
    /// named after its first address (after its print queue name where it has none): GET answers
    /// with the file at the request's path (200) or 404, PUT and POST write the body there, DELETE
    /// removes it.
    /// </summary>
    public class HttpCommunicationSimulator : IHttpCommunication
    {
        public override List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            return requests.ConvertAll(request => HttpGetRequest(request, secure));
        }

        public override HttpResponse HttpGetRequest(HttpRequest request, bool secure)
        {
            string file = DeviceFile(request);
            if (!File.Exists(file))
            {
                return new HttpResponse("404");
            }
            return new HttpResponse("200") { Body = File.ReadAllText(file) };
        }

        public override HttpResponse HttpPostRequest(HttpRequest request, bool secure)
        {
            return HttpPutRequest(request, secure);
        }

        public override HttpResponse HttpPutRequest(HttpRequest request, bool secure)
        {
            string file = DeviceFile(request);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, request.Body ?? string.Empty);
            return new HttpResponse("200");
        }

        public override HttpResponse HttpDeleteRequest(HttpRequest request, bool secure)
        {
            string file = DeviceFile(request);
            if (!File.Exists(file))
            {
                return new HttpResponse("404");
            }
            File.Delete(file);
            return new HttpResponse("200");
        }

        /// <summary>A simulated device has no USB lock to take.</summary>
        public override bool SetExclusiveUSBLock(ulong duration)
        {
            return true;
        }

        public override bool ReleaseExclusiveUSBLock()
        {
            return true;
        }

        private string DeviceFile(HttpRequest request)
        {
            string device = (AddressList != null && AddressList.Count > 0) ? AddressList[0] : PrintQueueFriendlyName;
            string path = request.Url.Split('?')[0].TrimStart('/');
            return Path.Combine(Environment.CurrentDirectory, device, path);
        }
    }
}

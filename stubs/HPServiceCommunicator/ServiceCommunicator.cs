// Stand-in for the device service's client library. There is no service process: the communicator
// works in process. GetHttpDevice registers a device by address and gives it a GUID, the Http*Request
// calls send the request to that address over HTTP, and the subscriptions and events are kept here.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace HPServiceCommunicator
{
    public class ServiceCommunicator
    {
        public delegate void EnumerationAddition();
        public delegate void EnumerationRemoval(string[] removed);
        public delegate void ServiceCloseDelegate();
        public delegate void DeviceConnectionStateCallBack(string deviceGuid, ConnectionState state);
        public delegate void EventingCallBack(string deviceGuid, EventTypes eventType);

        public enum ConnectionMethod { Http, Https }
        public enum ConnectionState { Connected, Disconnected }
        public enum EventTypes { ConfigurationChanged, ConnectionChanged }

        /// <summary>Raised when GetHttpDevice adds a device.</summary>
        public event EnumerationAddition ClientEnumerationAdditionEvent;
        /// <summary>Raised when an enumeration drops devices that no longer answer.</summary>
        public event EnumerationRemoval ClientEnumerationRemovalEvent;
        /// <summary>Raised when the process that holds the service ends.</summary>
        public event ServiceCloseDelegate SonServiceCloseEvent;

        private static ServiceCommunicator _instance;
        private readonly string _guid = Guid.NewGuid().ToString();
        private readonly Hashtable _deviceUrls = new Hashtable();        // device guid -> base url
        private readonly Hashtable _subscriptions = new Hashtable();     // device guid -> Subscription
        private readonly ArrayList _connectionCallBacks = new ArrayList();

        private class Subscription
        {
            public ArrayList Events;
            public EventingCallBack CallBack;
        }

        private ServiceCommunicator()
        {
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                if (SonServiceCloseEvent != null)
                {
                    SonServiceCloseEvent();
                }
            };
        }

        public static ServiceCommunicator Instance()
        {
            if (_instance == null)
            {
                _instance = new ServiceCommunicator();
            }
            return _instance;
        }

        public string GUID
        {
            get { return _guid; }
        }

        /// <summary>
        /// Registers the device at addr (host or host:port) and gives its GUID; an address registered before keeps its GUID.
        /// </summary>
        public bool GetHttpDevice(string addr, ConnectionMethod connMethod, ref string deviceGuid)
        {
            string url = (connMethod == ConnectionMethod.Https ? "https://" : "http://") + addr;
            foreach (DictionaryEntry entry in _deviceUrls)
            {
                if (url.Equals(entry.Value))
                {
                    deviceGuid = (string)entry.Key;
                    return true;
                }
            }
            deviceGuid = Guid.NewGuid().ToString();
            _deviceUrls[deviceGuid] = url;
            if (ClientEnumerationAdditionEvent != null)
            {
                ClientEnumerationAdditionEvent();
            }
            NotifyConnection(deviceGuid, ConnectionState.Connected);
            return true;
        }

        /// <summary>
        /// Checks every registered device; those that do not answer are dropped and reported.
        /// </summary>
        public void ForceDeviceEnumerationInService()
        {
            ArrayList removed = new ArrayList();
            foreach (string deviceGuid in new ArrayList(_deviceUrls.Keys))
            {
                DeviceResponse response;
                if (!Send(deviceGuid, "GET", new DeviceRequest(), out response))
                {
                    _deviceUrls.Remove(deviceGuid);
                    removed.Add(deviceGuid);
                    NotifyConnection(deviceGuid, ConnectionState.Disconnected);
                    NotifyEvent(deviceGuid, EventTypes.ConnectionChanged);
                }
            }
            if (removed.Count > 0 && ClientEnumerationRemovalEvent != null)
            {
                ClientEnumerationRemovalEvent((string[])removed.ToArray(typeof(string)));
            }
        }

        public bool HttpGetRequest(string DeviceGuid, DeviceRequest Request, out DeviceResponse Response)
        {
            return Send(DeviceGuid, "GET", Request, out Response);
        }

        public bool HttpDeleteRequest(string DeviceGuid, DeviceRequest Request, out DeviceResponse Response)
        {
            return SendChange(DeviceGuid, "DELETE", Request, out Response);
        }

        public bool HttpPostRequest(string DeviceGuid, DeviceRequest Request, out DeviceResponse Response)
        {
            return SendChange(DeviceGuid, "POST", Request, out Response);
        }

        public bool HttpPutRequest(string DeviceGuid, DeviceRequest Request, out DeviceResponse Response)
        {
            return SendChange(DeviceGuid, "PUT", Request, out Response);
        }

        /// <summary>
        /// Sends each request in turn; the responses come back in the same order. False where one fails.
        /// </summary>
        public bool HttpMultipleGetRequests(string DeviceGuid, ArrayList requests, out ArrayList Responses)
        {
            Responses = new ArrayList();
            foreach (DeviceRequest request in requests)
            {
                DeviceResponse response;
                if (!Send(DeviceGuid, "GET", request, out response))
                {
                    return false;
                }
                Responses.Add(response);
            }
            return true;
        }

        /// <summary>
        /// Lists the GUIDs of the registered devices.
        /// </summary>
        public bool ReturnListOfDevices(out ArrayList ListOfPrinters)
        {
            ListOfPrinters = new ArrayList(_deviceUrls.Keys);
            return true;
        }

        public bool SubscribeToConnectionChangeEvents(DeviceConnectionStateCallBack callBackMethod)
        {
            _connectionCallBacks.Add(callBackMethod);
            return true;
        }

        public bool SubscribeToEvents(string deviceGuid, EventTypes[] eventList, EventingCallBack callBackMethod)
        {
            if (!_deviceUrls.ContainsKey(deviceGuid))
            {
                return false;
            }
            Subscription subscription = new Subscription();
            subscription.Events = new ArrayList(eventList);
            subscription.CallBack = callBackMethod;
            _subscriptions[deviceGuid] = subscription;
            return true;
        }

        public bool UpdateEventSubscription(string deviceGuid, EventTypes[] eventList, bool remove)
        {
            Subscription subscription = (Subscription)_subscriptions[deviceGuid];
            if (subscription == null)
            {
                return false;
            }
            foreach (EventTypes eventType in eventList)
            {
                subscription.Events.Remove(eventType);
                if (!remove)
                {
                    subscription.Events.Add(eventType);
                }
            }
            return true;
        }

        public bool RemoveEventSubscription(string deviceGuid)
        {
            bool subscribed = _subscriptions.ContainsKey(deviceGuid);
            _subscriptions.Remove(deviceGuid);
            return subscribed;
        }

        /// <summary>
        /// A request that changes the device; a 2xx answer raises ConfigurationChanged for the device.
        /// </summary>
        private bool SendChange(string deviceGuid, string method, DeviceRequest request, out DeviceResponse response)
        {
            bool sent = Send(deviceGuid, method, request, out response);
            if (sent && response.StatusCode >= 200 && response.StatusCode < 300)
            {
                NotifyEvent(deviceGuid, EventTypes.ConfigurationChanged);
            }
            return sent;
        }

        /// <summary>
        /// One HTTP exchange with the device. False where the device is unknown or gives no answer.
        /// </summary>
        private bool Send(string deviceGuid, string method, DeviceRequest request, out DeviceResponse response)
        {
            response = null;
            string baseUrl = (string)_deviceUrls[deviceGuid];
            if (baseUrl == null)
            {
                return false;
            }
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(baseUrl + (request.Uri ?? "/"));
            webRequest.Method = method;
            try
            {
                if (request.Body != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(request.Body);
                    webRequest.ContentType = request.ContentType;
                    using (Stream stream = webRequest.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                response = ReadResponse((HttpWebResponse)webRequest.GetResponse());
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    return false;
                }
                response = ReadResponse((HttpWebResponse)ex.Response);
            }
            return true;
        }

        private static DeviceResponse ReadResponse(HttpWebResponse webResponse)
        {
            using (webResponse)
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
            {
                DeviceResponse response = new DeviceResponse();
                response.StatusCode = (int)webResponse.StatusCode;
                response.Body = reader.ReadToEnd();
                return response;
            }
        }

        private void NotifyConnection(string deviceGuid, ConnectionState state)
        {
            foreach (DeviceConnectionStateCallBack callBack in _connectionCallBacks)
            {
                callBack(deviceGuid, state);
            }
        }

        private void NotifyEvent(string deviceGuid, EventTypes eventType)
        {
            Subscription subscription = (Subscription)_subscriptions[deviceGuid];
            if (subscription != null && subscription.Events.Contains(eventType))
            {
                subscription.CallBack(deviceGuid, eventType);
            }
        }
    }
}

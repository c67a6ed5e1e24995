/*
 * Sends HTTP requests to a device over a composite USB channel, opening the shared CompositeStream
 * afresh for each call and disposing it when the call ends. Each request method goes through
 * OpenConnection, which retries the open on the current PortName through HackConnectUsb, then
 * hands the stream to the HTTP proxy and takes the proxy's Response. Connection failures and
 * unsuccessful proxy results come back as a response with code "904". Locking rewrites PortName to
 * include the lock key, so later requests open the locked port until ReleaseExclusiveUSBLock
 * restores the name.
 */
namespace Com.HP.App.Device.Communication
{
    using Com.HP.App.Device.HPHTTPProxy;
    using Com.HP.App.Device.HPHTTPProxy.HPStreams;
    using Com.HP.App.HPTools.LogTools;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public class HttpCompUSBCommunication : IHttpCommunication
    {
        private ILogger m_logger;
        private IHttpProxy m_httpProxy;
        /// <summary>
        /// Generated on the first lock and kept; release does not clear it, so a later lock reuses
        /// the same key.
        /// </summary>
        private string m_exclusiveLockKey;
        /// <summary>
        /// PortName as it was before locking; set only when empty, so repeated locks build on the
        /// unlocked name, and cleared by a successful release.
        /// </summary>
        private string m_initialPortName;
        /// <summary>
        /// Returned by HackConnectUsb as the request stream itself, so each using block that
        /// disposes the stream closes this shared instance.
        /// </summary>
        private CompositeStream m_compStream = null;

        public HttpCompUSBCommunication(ILogger logger, CompositeStream compStream, IHttpProxy httpProxy)
        {
            m_logger = logger;
            m_compStream = compStream;
            m_httpProxy = httpProxy;
        }

        /// <summary>
        /// Sends every request over one opened connection, timed by the first request's
        /// ConnectionTimeout, and returns one response per request in order. Returns null, not a
        /// "904" response, when the list is null or empty or the open fails.
        /// </summary>
        public override List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            if (requests != null && requests.Count > 0)
            {
                Stream ioStream;

                HttpResponse response = OpenConnection(out ioStream, requests[0].ConnectionTimeout);

                if (response.ResponseCode.Equals("200") && ioStream != null)
                {
                    using (ioStream)
                    {
                        List<HttpResponse> responses = new List<HttpResponse>(requests.Count);

                        foreach (HttpRequest request in requests)
                        {
                            m_httpProxy.DoRequest(ioStream, request.Request);

                            responses.Add(m_httpProxy.Response);
                        }

                        return responses;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The verb is not chosen here: GET, POST, PUT and DELETE all take the same
        /// HandleHttpRequest path, so request.Request alone decides what is sent.
        /// </summary>
        public override HttpResponse HttpGetRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request);
        }

        public override HttpResponse HttpPostRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request);
        }

        public override HttpResponse HttpPutRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request);
        }

        public override HttpResponse HttpDeleteRequest(HttpRequest request, bool secure)
        {
            return HandleHttpRequest(request);
        }

        /// <summary>
        /// Example: with PortName "USB001" and key k, a successful lock sets PortName to
        /// "USB001[k]"; a second lock still starts from "USB001", so brackets never stack. On
        /// failure PortName stays as it was.
        /// </summary>
        public override bool SetExclusiveUSBLock(ulong duration)
        {
            m_logger.LogInfo("**** Entering SetExclusiveUSBLock. ****", LogMessageType.Normal);

            if (m_exclusiveLockKey == null)
            {
                m_exclusiveLockKey = Guid.NewGuid().ToString();
            }

            if (m_initialPortName == null)
            {
                m_initialPortName = PortName;
            }

            bool lockAcquired = m_compStream.SetExclusiveUSBLock(m_exclusiveLockKey, duration);

            if (lockAcquired)
            {
                PortName = string.Format("{0}[{1}]", m_initialPortName, m_exclusiveLockKey);
                m_logger.LogError(string.Format("Setting ExclusiveBulkLock succeeded. Portname: {0}, Duration: {1}",
                    PortName, duration), LogMessageType.Error);
            }
            else
            {
                m_logger.LogError("Setting ExclusiveBulkLock failed!", LogMessageType.Error);
            }

            m_logger.LogInfo("---- Exiting SetExclusiveUSBLock. ----", LogMessageType.Normal);

            return lockAcquired;
        }

        /// <summary>
        /// Passes the pre-lock name and key, both null if no lock was ever taken. Only a successful
        /// release restores PortName; after a failure the locked name stays in use.
        /// </summary>
        public override bool ReleaseExclusiveUSBLock()
        {
            m_logger.LogInfo("**** Entering ReleaseExclusiveUSBLock. ****", LogMessageType.Normal);

            bool unlockCompleted = m_compStream.ReleaseExclusiveUSBLock(m_initialPortName, m_exclusiveLockKey);

            if (unlockCompleted)
            {
                if (m_initialPortName != null)
                {
                    PortName = m_initialPortName;
                }

                m_initialPortName = null;
                m_logger.LogError("Releasing ExclusiveBulkLock succeeded.", LogMessageType.Error);
                m_logger.LogError(string.Format("Releasing ExclusiveBulkLock succeeded. Portname: {0}", PortName), LogMessageType.Error);
            }
            else
            {
                m_logger.LogError("Releasing ExclusiveBulkLock failed!", LogMessageType.Error);
            }

            m_logger.LogInfo("---- Exiting ReleaseExclusiveUSBLock. ----", LogMessageType.Normal);

            return unlockCompleted;
        }

        #region Support functions

        /// <summary>
        /// Runs the request only if the open gave "200" and a stream; Success and SuccessClose both
        /// return the proxy's Response, and any other proxy result becomes "904". A failed open
        /// returns OpenConnection's "904" unchanged.
        /// </summary>
        private HttpResponse HandleHttpRequest(HttpRequest request)
        {
            Stream ioStream;

            HttpResponse response = OpenConnection(out ioStream, request.ConnectionTimeout);

            if (response.ResponseCode.Equals("200") && ioStream != null)
            {
                using (ioStream)
                {
                    HttpProxyReturnValue success = m_httpProxy.DoRequest(ioStream, request.Request);

                    if (success == HttpProxyReturnValue.Success || success == HttpProxyReturnValue.SuccessClose)
                    {
                        response = m_httpProxy.Response;
                    }
                    else
                    {
                        response = new HttpResponse("904");
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// A ConnectionTimeout of 0 becomes -1 before being passed down, while 5000 stays 5000.
        /// "200" here only means a stream was obtained; any exception during the open is logged and
        /// turned into "904".
        /// </summary>
        private HttpResponse OpenConnection(out Stream ioStream, int connectionTimeout)
        {
            ioStream = null;
            int timeout = -1;

            if (connectionTimeout != 0)
            {
                timeout = connectionTimeout;
            }

            try
            {
                // 2000 is the number of milliseconds HackConnectUsb sleeps between failed open
                // attempts.
                UsbConnection usbConnection = new UsbConnection(PortName, 2000);

                ioStream = HackConnectUsb(usbConnection, timeout);

                HttpResponse response = null;

                if (ioStream != null)
                {
                    response = new HttpResponse("200");
                }
                else
                {
                    response = new HttpResponse("904");
                }

                return response;
            }
            catch (Exception exception)
            {
                m_logger.LogError("Composite USB I/O exception: " + exception.Message, LogMessageType.Error);
                return new HttpResponse("904");
            }
        }

        /// <summary>
        /// Tries up to 120 opens, sleeping the polling interval after each failure, so with 2000 ms
        /// the sleeps alone total 240 seconds before null is returned.
        /// </summary>
        private Stream HackConnectUsb(UsbConnection usbConnection, int timeOut)
        {
            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            m_logger.LogInfo(string.Format("**** Entering HackConnectUsb. ****, Thread: {0}", threadId), LogMessageType.Normal);

            //create the channel
            const int MAXLOOP = 120;
            for (int count = 0; count < MAXLOOP; count++)
            {
                m_logger.LogInfo(string.Format("Connection try: {0}, Thread: {1}", count, threadId), LogMessageType.Error);
                m_logger.LogInfo(string.Format("Trying to connect a stream. Port: {0}, Thread: {1}", usbConnection.PortName, threadId), LogMessageType.Error);

                if (m_compStream.OpenConnection(usbConnection.PortName, timeOut))
                {
                    m_logger.LogInfo(string.Format("Connected to USB port. Port: {0}, Thread: {1}",
                        usbConnection.PortName, threadId), LogMessageType.Error);
                    m_logger.LogInfo(string.Format("---- Exiting HackConnectUsb. ----, Thread: {0}", threadId), LogMessageType.Error);
                    return m_compStream;
                }

                m_logger.LogInfo(string.Format("Could not open USB port, Thread: {0}", threadId), LogMessageType.Error);
                m_logger.LogInfo(string.Format("Sleeping for: {0} milliseconds, Thread: {1}",
                    usbConnection.ConnectionPollingInterval, threadId), LogMessageType.Error);

                Thread.Sleep(usbConnection.ConnectionPollingInterval);
            }

            m_logger.LogInfo(string.Format("Failed. Returning null, Thread: {0}", threadId), LogMessageType.Error);
            m_logger.LogInfo(string.Format("---- Exiting HackConnectUsb. ----, Thread: {0}", threadId), LogMessageType.Error);
            return null;
        }

        #endregion

        private class UsbConnection
        {
            public UsbConnection(string portName, int connectionPollingInterval)
            {
                PortName = portName;
                ConnectionPollingInterval = connectionPollingInterval;
            }

            public int ConnectionPollingInterval
            {
                get;
                private set;
            }

            public string PortName
            {
                get;
                private set;
            }

            public Stream UsbStream
            {
                get;
                set;
            }
        }
    }
}

/*
 * Wraps an HttpResponse in an exception, holding it in a Response property that only the
 * constructor sets.
 */
namespace Com.HP.App.Device.Communication
{
    using System;
    using global::Com.HP.App.Device.HPHTTPProxy;

    public class HttpCommunicationException: Exception
    {
        public HttpCommunicationException(HttpResponse response)
        {
            Response = response;
        }

        public HttpResponse Response { get; private set; }
    }
}

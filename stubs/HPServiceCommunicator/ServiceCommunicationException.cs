// Stand-in for the device service's client library: the error raised when the service cannot be reached.
using System;

namespace HPServiceCommunicator
{
    public class ServiceCommunicationException : Exception
    {
        /// <summary>
        /// The message is the format filled with args.
        /// </summary>
        public ServiceCommunicationException(string format, object[] args) : base(string.Format(format, args))
        {
        }
    }
}

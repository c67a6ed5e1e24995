using System.IO;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// A connection to a device (TCP, TLS, composite USB, Dot4) as a stream.
    /// </summary>
    public abstract class HPStream : Stream
    {
        /// <summary>The address or port that the connection was opened to.</summary>
        public string Address { get; set; }

        /// <summary>Opens the connection; timeOut in ms, -1 for the stream's default.</summary>
        public abstract bool OpenConnection(string address, int timeOut);

        /// <summary>Reads one byte.</summary>
        public abstract int Read();

        /// <summary>Reads up to buffer.Length bytes into buffer.</summary>
        public abstract int Read(byte[] buffer);
    }
}

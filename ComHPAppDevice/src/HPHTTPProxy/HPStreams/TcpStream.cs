/*
 * Wraps one TCP connection as a stream. OpenConnection picks the address family from the address
 * text, connects on PortNumber, and records whether the channel opened. Read and Write pass
 * through to the NetworkStream only while a client socket is held. A failing read or write closes
 * the connection and rethrows a plain Exception with the cause's message. Close drops the client
 * reference, so afterwards reads return 0 or -1 and writes do nothing until OpenConnection runs
 * again.
 */
using System;
using System.Net.Sockets;
using System.IO;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// TCP socket Channel
    /// </summary>
    public class TcpStream : HPStream
    {
        private ILogger m_logger;
        private MyTcpClient m_clientSocket;
        private NetworkStream m_stream;
        /// <summary>
        /// Result of the latest OpenConnection attempt, which OpenConnection returns.
        /// </summary>
        private bool m_didChannelOpen;

        public TcpStream(ILogger logger, int portNum)
        {
            this.m_logger = logger;
            this.PortNumber = portNum;
            m_didChannelOpen = false;
        }

        /// <summary>
        /// Attempts to open a TCP connection.
        /// Uses IPv6 for addresses containing a colon, IPv4 otherwise, and retries with IPv6 if IPv4 fails.
        /// </summary>
        /// <param name="address">
        /// IPv4 or IPv6 address of device to connect to.
        /// </param>
        /// <param name="timeOut">
        /// Timeout, in ms.
        /// </param>
        /// <returns>
        /// True if successful, false otherwise.
        /// </returns>
        public override bool OpenConnection(string address, int timeOut)
        {
            // The trimmed, lower-cased address is used for both the address family test and the
            // connect call.
            address = address.Trim();
            address = address.ToLower();

            // A timeout of -1 means none was supplied (HttpWebCommunication passes -1 when a
            // request's ConnectionTimeout is 0), so 12000 ms is used. Connect applies it only as
            // the receive and send timeout.
            if (timeOut == -1)
            {
                timeOut = 12000;
            }

            AddressFamily tryThisAddressFamilyFirst = AddressFamily.Unknown;
            if (address.Contains(":"))
            {
                tryThisAddressFamilyFirst = AddressFamily.InterNetworkV6;
            }
            else
            {
                tryThisAddressFamilyFirst = AddressFamily.InterNetwork;
            }

            try
            {
                Connect(address, timeOut, tryThisAddressFamilyFirst);
                if (m_clientSocket == null)
                {
                    m_logger.LogError("IPSocketStreams.OpenConnection(), Could not connect: " + this.Address, LogMessageType.Error);
                    m_didChannelOpen = false;
                }
                else
                {
                    m_didChannelOpen = true;
                }
            }
            catch (Exception e)
            {
                m_didChannelOpen = false;

                //
                // If we tried to use IPv4 first but we are giving it a IPV6 address
                // try IPv6 now.
                //
                if (tryThisAddressFamilyFirst == AddressFamily.InterNetwork)
                {
                    try
                    {
                        Connect(address, timeOut, AddressFamily.InterNetworkV6);
                        m_didChannelOpen = true;
                    }
                    catch (Exception er)
                    {
                        m_logger.LogError("Still could not connect: " + er.Message + " " + e.Message, LogMessageType.Error);
                        m_didChannelOpen = false;
                    }
                }

                //Clean up...
                if (!m_didChannelOpen && m_clientSocket != null)
                {
                    Close();
                }
            }

            return m_didChannelOpen;
        }


        /// <summary>
        /// Port number of socket to open.
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// The client from the last Connect, or null before any connection and after Close.
        /// </summary>
        public MyTcpClient TcpClient
        {
            get { return m_clientSocket; }
        }

        public NetworkStream Stream
        {
            get { return m_stream; }
        }


        /// <summary>
        /// Each call creates a new client for the given family and replaces both m_clientSocket and
        /// m_stream. The timeouts are set after Connect returns, so they bound reads and writes,
        /// not the connect itself.
        /// </summary>
        private void Connect(string address, int timeOut, AddressFamily addrFamily)
        {
            m_logger.LogInfo(string.Format("TcpStreams.Connect(): address: {0}, timeout: {1}", address, timeOut), LogMessageType.Information);
            m_clientSocket = new MyTcpClient(addrFamily);
            m_clientSocket.Connect(address, PortNumber);
            m_clientSocket.ReceiveTimeout = timeOut;
            m_clientSocket.SendTimeout = timeOut;
            m_stream = m_clientSocket.GetStream();            
        }

        public override void Close()
        {
            try
            {
                // Clearing m_clientSocket is what marks the channel closed. Read and Write check
                // it before touching m_stream, which keeps its old reference.
                if (m_stream != null && m_clientSocket != null)
                {
                    m_stream.Close();
                    m_clientSocket.Close();
                    m_clientSocket = null;
                }
            }
            catch (Exception e)
            {
                // If closing fails, the exception leaves here and base.Close is not reached.
                throw new Exception("IPSocketStreams.Close(): " + this.Address + ", Could not close connection: " + e.Message);
            }

            base.Close();
        }


        /// <summary>
        /// The socket has no length or position: Length and Position always report 0, and Position
        /// ignores assignments.
        /// </summary>
        public override bool CanRead        {            get { return true; }        }
        public override bool CanWrite       {            get { return true; }        }
        public override bool CanSeek        {            get { return false; }        }
        public override long Length         {            get { return 0; }        }
        public override long Position       {            get { return 0; } set { }        }

        /// <summary>
        /// Returns the byte as 0 to 255 (a received 0x41 gives 65), or -1 when no client is held or
        /// the read returns 0 bytes.
        /// </summary>
        public override int Read()
        {
            int ret = -1;
            if (m_clientSocket != null)
            {
                byte[] readOne = new byte[1];
                if (0 < Read(readOne, 0, 1))
                {
                    ret = readOne[0];
                }
            }
            return ret;
        }
        /// <summary>
        /// Read the full buffer from the stream and return the number of bytes actually read.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns>The number of bytes that have been read.</returns>
        public override int Read(byte[] buffer)
        {
            int state = 0;
            if (m_clientSocket != null)
            {
                try
                {
                    state = m_stream.Read(buffer, 0, buffer.Length);

                }
                catch (Exception e)
                {
                    // Closing before the rethrow drops the failed connection, so later calls find
                    // no client and return 0.
                    Close();
                    throw new Exception("IPSocketStreams.Read(): " + this.Address + ", Could not read from socket: " + e.Message);
                }
            }
            return state;
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            int state = 0;
            if (m_clientSocket != null)
            {
                try
                {
                    state = m_stream.Read(buffer, offset, count);

                }
                catch (Exception e)
                {
                    Close();
                    throw new Exception("IPSocketStreams.Read(): " + this.Address + ", Could not read from socket: " + e.Message);
                }
            }
            return state;
        }
        /// <summary>
        /// With no client held, the bytes are discarded without error.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_clientSocket != null)
            {
                try
                {
                    m_stream.Write(buffer, offset, count);
                }
                catch (Exception e)
                {
                    Close();
                    throw new Exception("IPSocketStreams.Write(): " +this.Address + ", Could not write to socket: " + e.Message);
                   
                }
            }
        }

        /// <summary>
        /// Write hands bytes straight to the NetworkStream, and this class keeps no buffer of its
        /// own to flush.
        /// </summary>
        public override void Flush()
        {
        }


        public override long Seek(long offset, SeekOrigin origin)
        {
            // for this stream Seek is a NO-OP
            return 0;
        }


        public override void SetLength(long value)
        {
            // for this stream this is a NO-OP
        }

    }

    /// <summary>
    /// TcpClient built for the family OpenConnection chose. GetSocket exposes the inherited
    /// protected Client socket.
    /// </summary>
    public class MyTcpClient : TcpClient
    {
        public MyTcpClient(AddressFamily family):base(family)
        {
            
        }
        public Socket GetSocket
        {
            get { return this.Client; }
        }
    }
}

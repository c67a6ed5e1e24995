/*
 * Provides an HPStream that speaks TLS to a device. OpenConnection opens a TCP connection to port
 * 443 through TcpStream, then layers an SslStream over that socket stream and runs the client
 * handshake. Reads and writes go through the SslStream only while the TCP client is set. On an I/O
 * error the stream closes itself and throws a new Exception that carries the address and the
 * original message. Length, Position and Seek report zero, and Flush and SetLength do nothing,
 * since the stream cannot seek.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /*
	* Implements TLS protocol for securing connection to devices
	*/
	public class TlsStream : HPStream
	{
		
		public TlsStream(ILogger logger)
		{
			m_logger = logger;
			m_didChannelOpen = false;
		}
		
		
		#region HPStream Inherited methods

        /// <summary>
        /// Returns true only when both the TCP connect and the handshake succeed. Only
        /// UnauthorizedAccessException is caught, so other handshake exceptions reach the caller
        /// instead of producing false.
        /// </summary>
        public override bool OpenConnection(string address, int timeout)
        {
            Address = address;
            TcpStream tcpStream = new TcpStream(m_logger, 443);
            if (tcpStream.OpenConnection(address, timeout))
            {
                // Assigned before the handshake, so it is non-null whenever the TCP connect
                // succeeded, whatever the handshake outcome.
                m_clientSocket = tcpStream.TcpClient;
                try
                {
                    m_stream = new SslStream(tcpStream.Stream, false, new RemoteCertificateValidationCallback(CertCallback));
                    // The connection address also serves as the target host name for the
                    // handshake.
                    m_stream.AuthenticateAsClient(address);
                    m_didChannelOpen = true;
                }
                catch (UnauthorizedAccessException eCatch)
                {
                    m_logger.LogError(string.Format("TlsStream.OpenConnection: creating SslStream failed: {0}", eCatch.Message), LogMessageType.Exception);
                    m_didChannelOpen = false;
                }
            }
            else
            {
                m_logger.LogError(string.Format("TlsStream.OpenConnection: Connection failed to port {0}", 443), LogMessageType.Exception);
                m_didChannelOpen = false;
            }
            return m_didChannelOpen;
        }

        public static bool CertCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errs)
        {
            // just accept all certificates
            return true;
        }
		
		public override bool CanRead
		{
			get { return true; }
		}
		
		public override bool CanWrite
		{
			get { return true; }
		}
		
		public override bool CanSeek
		{
			get { return false; }
		}

		public override long Length
		{
			get { return 0; }
		}
		
		/// <summary>
		/// Reads always return 0, and assignments are ignored.
		/// </summary>
		public override long Position
		{
			get 
            { 
                return 0; 
            }
            set
            {
                // Stream Position can't be set in this TLS stream
            }
				
		}
		
		/// <summary>
		/// Returns -1 when there is no client or no byte arrives; otherwise it returns the byte as
		/// 0 to 255, for example 65 for 0x41.
		/// </summary>
		public override int Read()
		{
            var retvalue = -1;
            if (m_clientSocket != null)
            {
                var readbuffer = new byte[1];
                if (0 < this.Read(readbuffer, 0, 1))
                {
                    retvalue = readbuffer[0];
                }
            }
            return retvalue;
		}
		
		public override int Read(byte[] buffer)
		{
            int readCount = 0;
            // Without a client this returns 0, the same value as end of stream.
            if (m_clientSocket != null)
            {
                try
                {
                    readCount = m_stream.Read(buffer, 0, buffer.Length);
                }
                catch(Exception e)
                {
                    // The stream is closed before rethrowing; the new exception keeps only the
                    // original message, not the inner exception.
                    Close();
                    throw new Exception ("IPSocketStreams.Read(): " + Address + ", Could not read from socket: " + e.Message);
                }
            }
            return readCount;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int readCount = 0;
            if (m_clientSocket != null)
            {
                try
                {
                    readCount = m_stream.Read(buffer, offset, count);
                }
                catch(Exception e)
                {
                    Close();
                    throw new Exception ("IPSocketStreams.Read(): " + Address + ", Could not read from socket: " + e.Message);
                }
            }
            return readCount;
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
            // With no client the write is silently skipped and no error is raised.
            if (m_clientSocket != null)
            {
                try
                {
                    m_stream.Write(buffer, offset, count);
                }
                catch(Exception e)
                {
                    Close();
                    throw new Exception ("IPSocketStreams.Write(): " + Address + ", Could not write to socket: " + e.Message);
                }
            }
		}
		
		public override void Flush()
		{
		}

		public override long Seek (long offset, SeekOrigin origin)
		{
			return 0;
		}
		
		public override void SetLength (long value)
		{
		}
		#endregion HPStream Inherited methods



        #region private/protected members
        private ILogger m_logger;
        private SslStream m_stream;

        private MyTcpClient m_clientSocket;
        private bool m_didChannelOpen;

        #endregion private/protected members
    }
}

/*
 * Presents the composite USB bulk channel as a forward-only, unseekable stream by calling
 * USBCompStreamsInterface64's static native functions directly. OpenConnection opens the bulk
 * channel and records whether that worked; until it has, reads return no data and writes drop
 * theirs, and Close releases the channel. Reads and writes pass through temporary arrays because
 * the native calls take a whole array with an in/out byte count and no offset.
 */
namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    using System;
    using Com.HP.App.HPTools.LogTools;
    using System.IO;
    using System.Threading;

    public class CompositeStream64 : HPStream
    {
        private ILogger m_logger;
        /// <summary>
        /// Set by OpenConnection; each read, write and Close checks it before touching the native
        /// channel.
        /// </summary>
        private bool m_didChannelOpen;

        public CompositeStream64(ILogger logger)
        {
            m_logger = logger;
        }

        #region Stream Management Class overrides

        /// <summary>
        /// A timeout of -1 becomes 60000 ms. Address is stored first so that later error messages
        /// name the port.
        /// </summary>
        public override bool OpenConnection(string address, int timeout)
        {
            Address = address;

            if (timeout == -1)
                timeout = 60000;

            m_logger.LogInfo(string.Format("CompositeStream64.OpenConnection(): OpenBulk() using port: {0}", address), LogMessageType.Error);
            m_didChannelOpen = USBCompStreamsInterface64.OpenBulk(address);
            if (!m_didChannelOpen)
            {
                m_logger.LogInfo(string.Format("CompositeStream64.OpenConnection(): Could not OpenBulk() using port: {0}", address), LogMessageType.Error);
            }

            return m_didChannelOpen;
        }

        /// <summary>
        /// If CloseBulk fails, the exception is thrown before base.Close runs.
        /// </summary>
        public override void Close()
        {
            if (m_didChannelOpen)
            {
                bool status = USBCompStreamsInterface64.CloseBulk();
                if (!status)
                    throw new System.Exception("CompositeStream64.CloseBulk() exception: " + Address);
            }
            base.Close();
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

        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
                if (Position > 0)
                    Position = value;
            }
        }

        #region Read (Stream function overrides)

        /// <summary>
        /// Returns the byte as 0 to 255, or -1 when the channel is closed or no byte arrived.
        /// </summary>
        public override int Read()
        {
            int returnValue = -1;

            if (m_didChannelOpen)
            {
                byte[] array = new byte[1];
                if (0 < Read(array, 0, 1))
                {
                    returnValue = array[0];
                }
            }

            return returnValue;
        }

        /// <summary>
        /// readSize goes in as the buffer length and comes back as the number of bytes read.
        /// Returns -1 on native failure and 0 when the channel is not open.
        /// </summary>
        public override int Read(byte[] buffer)
        {
            ulong readSize = 0;

            if (m_didChannelOpen)
            {
                readSize = (ulong)buffer.Length;

                bool status = USBCompStreamsInterface64.ReadBulk(buffer, ref readSize);

                if (!status)
                    return -1;
            }

            return (int)readSize;
        }

        /// <summary>
        /// Copies the whole temporary array to buffer at offset, so buffer needs offset + count
        /// bytes of room even on a short read. Example: count 4 with 3 bytes read copies 4 bytes
        /// and returns 3. A native failure returns 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            ulong size = (ulong)count;
            byte[] tmpBuffer = new byte[size];

            if (m_didChannelOpen && size != 0)
            {
                bool status = USBCompStreamsInterface64.ReadBulk(tmpBuffer, ref size);
                if (!status)
                    return 0;

                for (int i = 0; i < tmpBuffer.Length; i++)
                {
                    buffer[i + offset] = tmpBuffer[i];
                }

                return (int)size;
            }

            return 0;
        }

        #endregion

        #region Write (Stream function overrides)

        /// <summary>
        /// WriteBulk takes no offset, so the slice is first copied into an array starting at 0. A
        /// native failure throws with the port address, and each successful write costs at least
        /// 500 ms.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] tmpBuffer = new byte[count];

            for (int i = 0; i < tmpBuffer.Length; i++)
            {
                tmpBuffer[i] = buffer[i + offset];
            }

            if (m_didChannelOpen)
            {
                ulong writeLength = (ulong)count;

                bool status = USBCompStreamsInterface64.WriteBulk(tmpBuffer, ref writeLength);

                if (!status)
                    throw new System.Exception("CompositeStreams64.WriteBulk(): " + Address);

                //Make sure the USB package has been sent to the printer, so it will have the correct timing/sequence on the printer parser side.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Nothing to flush: Write hands its data straight to WriteBulk.
        /// </summary>
        public override void Flush()
        {
        }

        #endregion

        #region Incomplete Stream class function overrides - Not used!!!

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }
        #endregion

        #endregion
    }
}

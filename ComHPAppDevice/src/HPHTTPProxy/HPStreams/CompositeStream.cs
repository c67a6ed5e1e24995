namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    public class CompositeStream : HPStream
    {
        private Com.HP.App.HPTools.LogTools.ILogger m_logger;

        private ICompStreamsInterface m_compStreamsInterface = null;

        private bool m_didChannelOpen = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">ILogger object for verbose status logging</param>
        /// <param name="compStreamsInterface">ICompStreamsInterface object for TLV comm with printer</param>
        public CompositeStream(Com.HP.App.HPTools.LogTools.ILogger logger, ICompStreamsInterface compStreamsInterface)
        {
            //Store input parameters
            m_logger = logger;
            m_compStreamsInterface = compStreamsInterface;

            //We have not yet opened any channels
            m_didChannelOpen = false;
        }

        /// <summary>
        /// OpenBulkShim to start communication. 
        /// </summary>
        /// <param name="address">Port to use. "\\LPT1" | "\\com1" | "\\com2" | USB port</param>
        /// <param name="timeOut">port open timeout</param>
        /// <returns>True if communication with address/port opens OK, else false</returns>
        public override bool OpenConnection(string address, int timeOut)
        {
            Address = address;

            // If no timeout value is set, default to 60seconds
            if (-1 == timeOut)
                timeOut = 60000; //1 min: 1000 time units * 60 seconds/min
                
            m_logger.LogInfo("CompositeStreams.OpenConnection(): OpenBulk() using port: " + address, Com.HP.App.HPTools.LogTools.LogMessageType.INFO);
            m_didChannelOpen = m_compStreamsInterface.OpenBulkShim(address);
            if (!m_didChannelOpen) {
                m_logger.LogInfo("CompositeStreams.OpenConnection(): Could not OpenBulk() using port: " + address, Com.HP.App.HPTools.LogTools.LogMessageType.INFO);
            }

            return m_didChannelOpen;
        }


        /// <summary>
        /// Call the ExclusiveLockBulk method and set the lock for exclusive access to the port
        /// </summary>
        /// <param name="key">key value used for accessing the port. Default value will be used if a null value or empty string is passed</param>
        /// <param name="duration">Duration in milliseconds for which lock is set. It can range from 15min to 3hours. Any other value is set to max duration</param>
        /// <returns>If lock is set, return TRUE else returns FALSE</returns>
        public bool SetExclusiveUSBLock(string key, ulong duration)
        {
            return m_compStreamsInterface.ExclusiveBulkLockShim(null, key, duration);
        }

        /// <summary>
        /// Release the lock used for exclusive access to the port
        /// </summary>
        /// <param name="port">port to be released. Value Should be same as the value assigned in OpenBulk call</param>
        /// <param name="key">key value used for accessing. Default value will be used if a null value or empty string is passed</param>
        /// <returns>If Lock is released, return TRUE else returns FALSE</returns>
        public bool ReleaseExclusiveUSBLock(string port, string key)
        {
            return m_compStreamsInterface.ExclusiveBulkUnlockShim(port, key);
        }

        /// <summary>
        /// If necessary, cleanly-close communication before closing the stream
        /// </summary>
        public override void Close()
        {
            if (m_didChannelOpen)
            {
                //Close the bulk-channel
                bool closeBulkStatus = m_compStreamsInterface.CloseBulkShim();
                if (false == closeBulkStatus)
                {
                    throw new System.Exception("CompositeStreams.CloseBulk(): " + Address);
                } //if (false == closeBulkStatus)
            } //if (m_didChannelOpen)

            base.Close();
        } //public override void Close()


        /// <summary>
        /// Since this connection is bidirectional, this property returns true.
        /// </summary>
        public override bool CanRead { get { return true; } }

        /// <summary>
        /// Since this connection is bidirectional, this property returns true.
        /// </summary>
        public override bool CanWrite { get { return true; } }

        /// <summary>
        /// Since this connection is not seekable, this property returns false.
        /// </summary>
        public override bool CanSeek { get { return false; } }

        /// <summary>
        /// This property always returns 0 for port connection.
        /// </summary>
        public override long Length { get { return 0; } }

        /// <summary>
        /// This property always returns 0 for port connection.
        /// </summary>
        public override long Position
        {
            get { return 0; }
            set
            {
                if (Position > 0)
                {
                    Position = value;
                }
            }
        }

        /// <summary>
        /// Read a single byte from the stream
        /// </summary>
        /// <returns>The byte read, or -1 if the channel is not open or nothing could be read</returns>
        public override int Read()
        {
            int result = -1;

            if (m_didChannelOpen)
            {
                byte[] singleByte = new byte[1];
                if (0 < Read(singleByte, 0, 1))
                {
                    result = singleByte[0];
                }
            } //if (m_didChannelOpen)

            return result;
        }

        /// <summary>
        ///  Read buffer's count bytes from the upload-sink-endpoint
        /// </summary>
        /// <param name="buffer">Buffer for collecting the read data.</param>
        /// <returns>Actual bytes read.</returns>
        public override int Read(byte[] buffer)
        {
            // For normal (i.e. non-Ping & non-Get RefId) TLV/Jobcontrol messages
            ulong bytesRead = 0;

            if (m_didChannelOpen)
            {
                //Read the printer's response to our request
                bytesRead = (ulong)buffer.Length;
                bool readStatus = m_compStreamsInterface.ReadBulkShim(buffer, ref bytesRead);
                if (false == readStatus)
                {
                    return -1;
                } //if (false == readStatus)

            } //if (m_didChannelOpen)

            return (int)bytesRead;
        }


        /// <summary> 
        /// Read the requested number of bytes from the stream
        /// </summary>
        /// <param name="buffer">The buffer for collecting read data</param>
        /// <param name="offset">The designated offset</param>
        /// <param name="count">Read byte count</param>
        /// <returns>0 if nothing could be read, else the bytes actually read</returns>
        /// <seealso cref="Read(byte[])" />
        public override int Read(byte[] buffer, int offset, int count)
        {
            ulong numBytesToRead = (ulong)count;
            byte[] destBuf = new byte[numBytesToRead];

            if (m_didChannelOpen && (0 != numBytesToRead))
            {
                //Read the printer's response to our request
                bool readStatus = m_compStreamsInterface.ReadBulkShim(destBuf, ref numBytesToRead);
                if (false == readStatus)
                {
                    return 0;
                } //if (false == readStatus)

                // Copy the data retrieved from the printer into the location and length
                // expected by our caller
                for (int txIndex = 0; txIndex < destBuf.Length; txIndex++)
                {
                    buffer[txIndex + offset] = destBuf[txIndex];
                }

                return (int)numBytesToRead;
            } //if (m_didChannelOpen)

            return 0;
        }


        /// <summary>  Writes the buffer contents to the upload-sink-endpoint.
        /// </summary>
        /// <param name="buffer">Buffer of data to send to the printer: CAN be EMPTY!!!</param>
        /// <param name="offset">Offset from the buffer start, where data should start</param>
        /// <param name="count">Transmitted data size</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] destBuf = new byte[count];

            // Copy the caller's data, starting at the given offset, into the
            // buffer that is sent to the printer
            for (int i = 0; i < destBuf.Length; i++)
            {
                destBuf[i] = buffer[i + offset];
            }

            if (m_didChannelOpen)
            {
                //Send message to printer
                ulong bytesWritten = (ulong)count;
                bool writeStatus = m_compStreamsInterface.WriteBulkShim(destBuf, ref bytesWritten);
                if (false == writeStatus)
                {
                    throw new System.Exception("CompositeStreams.WriteBulk(): " + Address);
                }    //if (false == writeStatus)

                // Delay call has been added to the write function so that the printer has time to
                // process the TLV request before the stream is closed.  Otherwise the printer is likely to
                // discard the TLV chunk and the JobControlResponse is never obtained.
                System.Threading.Thread.Sleep(500);
            } //if (m_didChannelOpen)
        }


        /// <summary>
        /// This function does nothing for port communication
        /// </summary>
        public override void Flush()
        {
        }


        /// <summary>
        /// This function does nothing because this stream is not seekable
        /// </summary>
        /// <param name="offset">Dummy value that is not used</param>
        /// <param name="origin">Dummy value that is not used</param>
        /// <returns>This function just returns 0</returns>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return 0;
        }


        /// <summary>
        /// This function does nothing for port communication
        /// </summary>
        /// <param name="value">Dummy value that is not used</param>
        public override void SetLength(long value)
        {
        }

    } //class CompositeStream : HPStream
} //namespace Com.HP.App.Device.HPHTTPProxy.HPStreams

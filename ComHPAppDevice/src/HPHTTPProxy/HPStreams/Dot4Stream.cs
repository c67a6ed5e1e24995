using System;
using System.IO;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// Implementation of HPStream that utilizes the DOT4 protocol to connect to the printer
    /// </summary>
    public class Dot4Stream : HPStream
    {
        /// <summary>
        /// Port number of the Dot4 port
        /// </summary>
        private Int32 m_portNum;

        /// <summary>
        /// Service name associated with the Dot4 port
        /// </summary>
        private String m_serviceName;

        /// <summary>
        /// IO channel port to use (true if stream, false if pipe)
        /// </summary>
        private Boolean m_useStream;

        /// <summary>
        /// Flag to indicate whether the open succeeded
        /// </summary>
        private Boolean m_didChannelOpen;

        /// <summary>
        /// logging object
        /// </summary>
        private Com.HP.App.HPTools.LogTools.ILogger m_logger;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="logger">logging object</param>
        /// <param name="portNum">Port number to open</param>
        /// <param name="serviceName">Service Name associted with the OpenDot4 port</param>
        /// <param name="useStream">Determines if port is stream or pipe</param>
        public Dot4Stream(Com.HP.App.HPTools.LogTools.ILogger logger, Int32 portNum, String serviceName, Boolean useStream) :
            base()
        {
            m_logger = logger;
            m_portNum = portNum;
            m_serviceName = serviceName;
            m_useStream = useStream;
            m_didChannelOpen = false;
        }

        /// <summary>
        /// Opens the dot4 connection
        /// </summary>
        /// <param name="address">Dot4 port address</param>
        /// <param name="timeout">NOT USED</param>
        /// <returns>Success of opening connection</returns>
        public override Boolean OpenConnection(String address, Int32 timeout)
        {
            Address = address;
            m_didChannelOpen = Dot4StreamsInterface.OpenConnection(address, m_portNum, m_serviceName, m_useStream);
            if (m_didChannelOpen == false)
            {
                m_logger.LogInfo(String.Format(
                    "Dot4StreamsInterface.OpenConnection(): Could not OpenConnection() using port: {0}", address), 
                    HPTools.LogTools.LogMessageType.Info);
            }

            return m_didChannelOpen;
        }

        /// <summary>
        /// Closes the dot4 connection
        /// </summary>
        public override void Close()
        {
            if (m_didChannelOpen)
            {
                Boolean success = Dot4StreamsInterface.Close();
                if (!success)
                {
                    throw new Exception("Dot4Stream.Close(), could not close connection: " + Address);
                }
            }

            base.Close();
        }

        /// <summary>
        /// Returns if reading is allowed
        /// </summary>
        public override Boolean CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns if writing is allowed
        /// </summary>
        public override Boolean CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns if seeking is allowed
        /// </summary>
        public override Boolean CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the stream length
        /// </summary>
        public override Int64 Length
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the current position
        /// </summary>
        public override Int64 Position
        {
            get
            {
                return 0;
            }

            set
            {
                if (Position > 0)
                {
                    Position = value;
                }
            }
        }

        /// <summary>
        /// Reads a byte from the stream and advances the position
        /// 
        /// NOTE: This function reads one byte at a time and may adversely affect
        /// streaming performance.
        /// </summary>
        /// <returns>the next byte or -1 if an error occurred or nothing was read</returns>
        public override Int32 Read()
        {
            Int32 retVal = -1;
            if (m_didChannelOpen)
            {
                Byte[] buffer = new Byte[1];
                if (0 < Read(buffer, 0, 1))  // Read gives -1 on an error and 0 where nothing came
                {
                    retVal = buffer[0];
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads a sequence of bytes from the stream and advances the position
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <returns>number of bytes successfully read, or -1 in cases of error</returns>
        public override Int32 Read(Byte[] buffer)
        {
            UInt64 numBytes = 0;
            if (m_didChannelOpen)
            {
                numBytes = (UInt64)buffer.Length;
                Boolean success = Dot4StreamsInterface.Read(buffer, ref numBytes);
                if (!success)
                {
                    return -1;
                }
            }
            //success
            return (Int32)numBytes;
        }

        /// <summary>
        /// Reads a sequence of bytes from the stream
        /// and advances the position 
        /// 
        /// Up to count bytes are read and stored in the object
        /// array buffer starting at offset.
        /// </summary>
        /// <param name="buffer">buffer where bytes are stored</param>
        /// <param name="offset">index where to start filling the passed
        /// buffer</param>
        /// <param name="count">maximum number of bytes to read</param>
        /// <returns>Returns the total number of bytes read into the
        /// buffer. This can be less than the number of bytes requested
        /// or -1 in cases of error</returns>
        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        {
            UInt64 nBytes = (UInt64)count;
            Byte[] readBytes = new byte[nBytes];

            if (m_didChannelOpen)
            {
                if (nBytes != 0)
                {
                    Boolean success = Dot4StreamsInterface.Read(readBytes, ref nBytes);
                    if (!success)
                    {
                        return -1;
                    }

                    for (int i = 0; i < readBytes.Length; i++)
                    {
                        buffer[i + offset] = readBytes[i];
                    }

                    //success
                    return (Int32)nBytes;
                }
            }

            // if we got here, there were no bytes requested, or no
            // newly read bytes
            return 0;
        }

        /// <summary>
        /// Writes a sequence of bytes to the stream and advances the current
        /// position by the number of bytes written.
        /// 
        /// Writes count bytes to this stream from the passed
        /// buffer, starting at offset.
        /// </summary>
        /// <param name="buffer">buffer that contains data</param>
        /// <param name="offset">offset to buffer where bytes begin</param>
        /// <param name="count">maximum number of bytes to write</param>
        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            Byte[] data = new byte[count];

            // Pull out the bytes in the size that we are actually writing
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = buffer[i + offset];
            }

            if (m_didChannelOpen)
            {
                UInt64 sendSizeBytes = (UInt64)count;
                Boolean success = Dot4StreamsInterface.Write(data, ref sendSizeBytes);

                if (!success)
                {
                    throw new Exception("Dot4Stream.Write(): " + Address);
                }
            }
        }

        /// <summary>
        /// Not Implemented - Writes any buffered data to the underlying device.
        /// </summary>
        public override void Flush()
        {
            /* NOT IMPLEMENTED */
        }

        /// <summary>
        /// Not Implemented - Sets the current position of the current stream to the given value.
        /// </summary>
        /// <param name="offset">The point relative to origin from which to begin seeking.</param>
        /// <param name="origin">Specifies the beginning, the end, or the current position as a reference point for origin, using a value of type SeekOrigin.</param>
        /// <returns>The new position in the stream.</returns>
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            /* NOT IMPLEMENTED */
            return 0;
        }

        /// <summary>
        /// Not Implemented - Sets the length of the current stream.
        /// </summary>
        public override void SetLength(Int64 value)
        {
            /* NOT IMPLEMENTED */
        }
    }
}

using System;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device.HPHTTPProxy.CompioWorkaround
{
    /// <summary>
    /// Reads the composite channel (hppccompio) a whole block at a time and keeps the bytes that a
    /// caller did not take, for its next read; a read of a few bytes then loses none of the block.
    /// </summary>
    public class ReadBuffer
    {
        private const int BlockSize = 16384;

        private readonly ILogger m_logger;
        private readonly byte[] m_block = new byte[BlockSize];
        private int m_start;
        private int m_end;

        public ReadBuffer(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Fills bytes with up to size bytes; size is set to the number given.
        /// </summary>
        /// <returns>false where the channel read failed and nothing was kept.</returns>
        public bool BufferedRead(byte[] bytes, ref ulong size)
        {
            if (m_start == m_end)
            {
                ulong read = BlockSize;
                if (!USBCompStreamsInterface.ReadBulk(m_block, ref read))
                {
                    m_logger.LogError("ReadBuffer: ReadBulk failed", LogMessageType.Error);
                    size = 0;
                    return false;
                }
                m_start = 0;
                m_end = (int)read;
            }
            int count = (int)Math.Min(size, (ulong)(m_end - m_start));
            Array.Copy(m_block, m_start, bytes, 0, count);
            m_start += count;
            size = (ulong)count;
            return true;
        }
    }
}

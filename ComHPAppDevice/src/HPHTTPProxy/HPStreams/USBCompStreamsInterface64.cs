/*
 * Binds the native hppdcompio library for composite USB bulk transfer, exclusive bulk locking and
 * interrupt events, and exposes each binding through an instance shim method for
 * ICompStreamsInterface. Every shim but ReadBulkShim calls its native function directly;
 * ReadBulkShim goes through a ReadBuffer built in the constructor. Because the native functions
 * are public and static, CompositeStream64 calls ReadBulk directly and so bypasses that buffer.
 */
namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    using System;
    using System.Runtime.InteropServices;
    using Com.HP.App.HPTools.LogTools;

    public class USBCompStreamsInterface64 : ICompStreamsInterface
    {
        private ILogger m_logger;

        /// <summary>
        /// Built with the same logger as this object and used only by ReadBulkShim.
        /// </summary>
        private Com.HP.App.Device.HPHTTPProxy.CompioWorkaround.ReadBuffer m_readBuffer;

        #region COMPIO64 native functions

        [DllImport("hppdcompio")]
        public static extern bool IsConnected(string port);
        [DllImport("hppdcompio")]
        public static extern bool OpenBulk(string port);
        /// <summary>
        /// Like CloseInterrupt and CancelInterrupt, this takes no port argument, so the native
        /// library itself tracks which channel it applies to.
        /// </summary>
        [DllImport("hppdcompio")]
        public static extern bool CloseBulk();
        /// <summary>
        /// size is in/out: CompositeStream64 passes the array's length and reads back the number of
        /// bytes read.
        /// </summary>
        [DllImport("hppdcompio")]
        public static extern bool ReadBulk(byte[] bytes, ref ulong size);
        [DllImport("hppdcompio")]
        public static extern bool WriteBulk(byte[] bytes, ref ulong size);
        [DllImport("hppdcompio")]
        public static extern void SetTimeout(ulong timeout);
        [DllImport("hppdcompio")]
        public static extern void SetOpenTimeout(ulong timeout);
        [DllImport("hppdcompio")]
        public static extern bool WaitForInterruptEvent(IntPtr InterruptEvent);
        [DllImport("hppdcompio")]
        public static extern bool ExclusiveBulkLock(string port, string key, ulong duration);
        [DllImport("hppdcompio")]
        public static extern bool ExclusiveBulkUnlock(string port, string key);
        [DllImport("hppdcompio")]
        public static extern bool ExclusiveBulkCheckPermission(string port, string key);
        [DllImport("hppdcompio")]
        public static extern IntPtr OpenInterrupt(string port);
        [DllImport("hppdcompio")]
        public static extern bool CloseInterrupt();
        [DllImport("hppdcompio")]
        public static extern bool CancelInterrupt();

        #endregion

        public USBCompStreamsInterface64(ILogger logger)
        {
            m_logger = logger;
            m_readBuffer = new Com.HP.App.Device.HPHTTPProxy.CompioWorkaround.ReadBuffer(logger);
        }

        public bool IsConnectedShim(string port)
        {
            return IsConnected(port);
        }

        public bool OpenBulkShim(string port)
        {
            return OpenBulk(port);
        }

        public bool CloseBulkShim()
        {
            return CloseBulk();
        }

        /// <summary>
        /// Unlike the other shims, this does not call ReadBulk directly; it passes bytes and size
        /// by reference to m_readBuffer.BufferedRead.
        /// </summary>
        public bool ReadBulkShim(byte[] bytes, ref ulong size)
        {
            return m_readBuffer.BufferedRead(bytes, ref size);
        }

        public bool WriteBulkShim(byte[] bytes, ref ulong size)
        {
            return WriteBulk(bytes, ref size);
        }

        public void SetTimeoutShim(ulong timeout)
        {
            SetTimeout(timeout);
        }

        public void SetOpenTimeoutShim(ulong timeout)
        {
            SetOpenTimeout(timeout);
        }

        public bool WaitForInterruptEventShim(IntPtr InterruptEvent)
        {
            return WaitForInterruptEvent(InterruptEvent);
        }

        public bool ExclusiveBulkLockShim(string port, string key, ulong duration)
        {
            return ExclusiveBulkLock(port, key, duration);
        }

        public bool ExclusiveBulkUnlockShim(string port, string key)
        {
            return ExclusiveBulkUnlock(port, key);
        }

        public bool ExclusiveBulkCheckPermissionShim(string port, string key)
        {
            return ExclusiveBulkCheckPermission(port, key);
        }

        public IntPtr OpenInterruptShim(string port)
        {
            return OpenInterrupt(port);
        }

        public bool CloseInterruptShim()
        {
            return CloseInterrupt();
        }

        public bool CancelInterruptShim()
        {
            return CancelInterrupt();
        }
    }
}

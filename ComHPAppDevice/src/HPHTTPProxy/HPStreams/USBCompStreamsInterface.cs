using System;
using System.Runtime.InteropServices;

using Com.HP.App.HPTools.LogTools;
using Com.HP.App.Device.HPHTTPProxy.CompioWorkaround;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// Simple wrapper around "hppccompio.dll"
    /// </summary>
    public class USBCompStreamsInterface : ICompStreamsInterface
    {
        ILogger m_logger;

        /// <summary>
        /// Buffers data read from the device. Reads from the device go through this buffer so that
        /// data already read but not yet consumed by a client is not lost between calls.
        /// </summary>
        private ReadBuffer m_readBuffer;

        #region CompStreams2 class methods

        /// <summary>
        /// Checks whether a USB device is connected on the given port.
        /// 
        /// Example port name: "//./USB001"
        /// </summary>
        /// <param name="port"></param>
        [DllImport("hppccompio")]
        public static extern bool IsConnected(String port);

        /// <summary>
        /// Opens USB connection. Must be done before Reads/Writes are performed
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern bool OpenBulk(String port);

        /// <summary>
        /// Closes USB connection. Should be called before ending program. If not, program stalls until 
        /// connection times out.
        /// </summary>
        [DllImport("hppccompio")]
        public static extern bool CloseBulk();

        /// <summary>
        /// Performs a data read from USB device. Read blocks until one of the following occurs:
        /// Data has been read from device (size == 0 and returns true)
        /// Timeout has occurred (size == 0 and returns false)
        /// SDK buffer filled (size == device end point size and returns true)
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        [DllImport("hppccompio")]
        public static extern bool ReadBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Performs a data write to the USB device. Write blocks until all bytes are copied into the 
        /// SDKs internal buffer or timeout occurs. In the case of failure (timeout), the total amount of
        /// bytes written to the SDK buffer are set in size and false is returned.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        [DllImport("hppccompio")]
        public static extern bool WriteBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Sets both read and write timeout
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        [DllImport("hppccompio")]
        public static extern void SetTimeout(ulong timeout);

        [DllImport("hppccompio")]
        public static extern void SetOpenTimeout(ulong timeout);

        /// <summary>
        /// Waits for an interrupt signal from the USB device
        /// </summary>
        /// <param name="InterruptEvent">Handle to interrupt. Get from calling OpenInterrupt.</param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern bool WaitForInterruptEvent(IntPtr InterruptEvent);

        /// <summary>
        /// Locks the USB device so other threads cannot access it.
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string that unlocks the USB device</param>
        /// <param name="duration">Time that lock is valid in milliseconds</param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern bool ExclusiveBulkLock(String port, String key, ulong duration);

        /// <summary>
        /// Releases lock placed by ExclusiveBulkLock
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string to unlock device</param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern bool ExclusiveBulkUnlock(String port, String key);

        /// <summary>
        /// Determines if currently calling thread has permission to the locked USB device
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string used to granting access</param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern bool ExclusiveBulkCheckPermission(String port, String key);

        /// <summary>
        /// Retrieves handle to interrupt
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <returns></returns>
        [DllImport("hppccompio")]
        public static extern IntPtr OpenInterrupt(String port);

        /// <summary>
        /// Closes interrupt handle
        /// </summary>
        [DllImport("hppccompio")]
        public static extern bool CloseInterrupt();

        /// <summary>
        /// Interrupts a call to WaitForEventInterrupt provided it was called in a different thread. Will not
        /// cause any effect if an interrupt event is not being waited on at the time this unction is called. 
        /// It is strictly a way to exit a thread that is waiting on an interrupt event that won't happen.
        /// </summary>
        [DllImport("hppccompio")]
        public static extern bool CancelInterrupt();

        #endregion CompStreams2 class methods
        
        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="logger">Logging object</param>
        public USBCompStreamsInterface(ILogger logger)
        {
            m_logger = logger;
            m_readBuffer = new ReadBuffer(logger);
        }

        #region CompStreams Method Shims

        public bool IsConnectedShim(String port)
        {
            return IsConnected(port);
        }

        public bool OpenBulkShim(String port)
        {
            return OpenBulk(port);
        }

        public bool CloseBulkShim()
        {
            return CloseBulk();
        }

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

        public bool ExclusiveBulkLockShim(String port, String key, ulong duration)
        {
            return ExclusiveBulkLock(port, key, duration);
        }

        public bool ExclusiveBulkUnlockShim(String port, String key)
        {
            return ExclusiveBulkUnlock(port, key);
        }

        public bool ExclusiveBulkCheckPermissionShim(String port, String key)
        {
            return ExclusiveBulkCheckPermission(port, key);
        }

        public IntPtr OpenInterruptShim(String port)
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

        #endregion
    }

    /// <summary>
    /// Simple wrapper around "FXCompChannel.dll"
    /// </summary>
    public class LegacyUSBCompStreamsInterface
    {
        #region FXCompChannelDLL class methods
        /// <summary>
        /// Opens USB connection. Must be done before Reads/Writes are performed
        /// </summary>
        /// <param name="port">USB port name to open</param>
        /// <returns>the connection is successfully open or not</returns>
        [DllImport("FXCompChannel")]
        public static extern bool OpenBulk(String port);

        /// <summary>
        /// Closes USB connection. Should be called before ending program. If not, program stalls until 
        /// connection times out.
        /// </summary>
        /// <returns>success of operation</returns>
        [DllImport("FXCompChannel")]
        public static extern bool CloseBulk();

        /// <summary>
        /// Performs a data read from USB device. Read blocks until one of the following occurs:
        /// Data has been read from device (size == 0 and returns true)
        /// Timeout has occurred (size == 0 and returns false)
        /// SDK buffer filled (size == device end point size and returns true)
        /// </summary>
        /// <param name="bytes">buffer where data is put</param>
        /// <param name="size">size of the buffer</param>
        /// <returns>the reading operation is successfully completed or not</returns>
        [DllImport("FXCompChannel")]
        public static extern bool ReadBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Performs a data write to the USB device. Write blocks until all bytes are copied into the 
        /// SDKs internal buffer or timeout occurs. In the case of failure (timeout), the total amount of
        /// bytes written to the SDK buffer are set in size and false is returned.
        /// </summary>
        /// <param name="bytes">bytes to write</param>
        /// <param name="size">numbe of bytes to write</param>
        /// <returns>the writing operation failed or succeeded</returns>
        [DllImport("FXCompChannel")]
        public static extern bool WriteBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Retreives the number of bytes copied into the SDK buffer
        /// </summary>
        /// <returns>number of bytes are read by the library</returns>
        [DllImport("FXCompChannel")]
        public static extern ulong BytesAvailable();

        /// <summary>
        /// Retrieves the last port status recieved
        /// </summary>
        /// <returns>the last read status from usb library</returns>
        [DllImport("FXCompChannel")]
        public static extern ulong GetLastStatus();

        /// <summary>
        /// Retrieves the set timeout value
        /// </summary>
        /// <returns>get current timeout</returns>
        [DllImport("FXCompChannel")]
        public static extern ulong GetTimeout();

        /// <summary>
        /// Sets both read and write timeout
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        [DllImport("FXCompChannel")]
        public static extern void SetTimeout(ulong timeout);
        #endregion FXCompChannelDLL class methods

        /// <summary>
        /// class constructor
        /// </summary>
        public LegacyUSBCompStreamsInterface()
        {
            Console.WriteLine("CompositeStreamInterface constructor: initializing...");
        }
    }
}

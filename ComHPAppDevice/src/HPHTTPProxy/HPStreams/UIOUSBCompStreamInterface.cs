using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// Simple wrapper around "hpbuio32.dll". Essentially just a copy of USBCompStreamsInterface that uses
    /// a different native library for the composite channel.
    /// </summary>
    public class UIOUSBCompStreamInterface : ICompStreamsInterface
    {
        Com.HP.App.HPTools.LogTools.ILogger m_logger;


        /// <summary>
        /// Checks whether a USB device is connected on the given port.
        /// 
        /// Example port name: "//./USB001"
        /// </summary>
        /// <param name="port"></param>
        [DllImport("hpbuio32")]
        public static extern bool IsConnected(String port);

        /// <summary>
        /// Opens USB connection. Must be done before Reads/Writes are performed
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern bool OpenBulk(String port);

        /// <summary>
        /// Closes USB connection. Should be called before ending program. If not, program stalls until 
        /// connection times out.
        /// </summary>
        [DllImport("hpbuio32")]
        public static extern bool CloseBulk();

        /// <summary>
        /// Performs a data read from USB device. Read blocks until one of the following occurs:
        /// Data has been read from device (size == 0 and returns true)
        /// Timeout has occurred (size == 0 and returns false)
        /// SDK buffer filled (size == device end point size and returns true)
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        [DllImport("hpbuio32")]
        public static extern bool ReadBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Performs a data write to the USB device. Write blocks until all bytes are copied into the 
        /// SDKs internal buffer or timeout occurs. In the case of failure (timeout), the total amount of
        /// bytes written to the SDK buffer are set in size and false is returned.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="size"></param>
        [DllImport("hpbuio32")]
        public static extern bool WriteBulk(byte[] bytes, ref ulong size);

        /// <summary>
        /// Sets both read and write timeout
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        [DllImport("hpbuio32")]
        public static extern void SetTimeout(ulong timeout);

        [DllImport("hpbuio32")]
        public static extern void SetOpenTimeout(ulong timeout);

        /// <summary>
        /// Waits for an interrupt signal from the USB device
        /// </summary>
        /// <param name="InterruptEvent">Handle to interrupt. Get from calling OpenInterrupt.</param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern bool WaitForInterruptEvent(IntPtr InterruptEvent);

        /// <summary>
        /// Locks the USB device so other threads cannot access it.
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string that unlocks the USB device</param>
        /// <param name="duration">Time that lock is valid in milliseconds</param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern bool ExclusiveBulkLock(String port, String key, ulong duration);

        /// <summary>
        /// Releases lock placed by ExclusiveBulkLock
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string to unlock device</param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern bool ExclusiveBulkUnlock(String port, String key);

        /// <summary>
        /// Determines if currently calling thread has permission to the locked USB device
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <param name="key">Random string used to granting access</param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern bool ExclusiveBulkCheckPermission(String port, String key);

        /// <summary>
        /// Retrieves handle to interrupt
        /// </summary>
        /// <param name="port">Name of the USB port</param>
        /// <returns></returns>
        [DllImport("hpbuio32")]
        public static extern IntPtr OpenInterrupt(String port);

        /// <summary>
        /// Closes interrupt handle
        /// </summary>
        [DllImport("hpbuio32")]
        public static extern bool CloseInterrupt();

        /// <summary>
        /// Interrupts a call to WaitForEventInterrupt provided it was called in a different thread. Will not
        /// cause any effect if an interrupt event is not being waited on at the time this unction is called. 
        /// It is strictly a way to exit a thread that is waiting on an interrupt event that won't happen.
        /// </summary>
        [DllImport("hpbuio32")]
        public static extern bool CancelInterrupt();

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="logger">Logging object</param>
        public UIOUSBCompStreamInterface(Com.HP.App.HPTools.LogTools.ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Method to see if this DLL is present on the system
        /// </summary>
        /// <returns></returns>
        public static bool isPresent()
        {
            bool found = false;
            string szWinDir = System.Environment.GetEnvironmentVariable("SystemRoot");

            found = File.Exists(szWinDir+"\\SysWOW64\\hpbuio32.dll");

            if(found == false)
            {
                found = File.Exists(szWinDir + "\\System32\\hpbuio32.dll");
            }
           
            return found;
        }

        #region CompStreamsDll Method Shims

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
            return ReadBulk(bytes, ref size);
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

}

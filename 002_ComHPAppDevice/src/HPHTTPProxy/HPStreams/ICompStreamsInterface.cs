using System;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// The calls of a composite USB channel library, as shims.
    /// </summary>
    public interface ICompStreamsInterface
    {
        bool IsConnectedShim(String port);
        bool OpenBulkShim(String port);
        bool CloseBulkShim();
        bool ReadBulkShim(byte[] bytes, ref ulong size);
        bool WriteBulkShim(byte[] bytes, ref ulong size);
        void SetTimeoutShim(ulong timeout);
        void SetOpenTimeoutShim(ulong timeout);
        bool WaitForInterruptEventShim(IntPtr InterruptEvent);
        bool ExclusiveBulkLockShim(String port, String key, ulong duration);
        bool ExclusiveBulkUnlockShim(String port, String key);
        bool ExclusiveBulkCheckPermissionShim(String port, String key);
        IntPtr OpenInterruptShim(String port);
        bool CloseInterruptShim();
        bool CancelInterruptShim();
    }
}

using System;

namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
    /// <summary>
    /// The calls of a composite USB channel library that CompositeStream makes, as shims.
    /// </summary>
    public interface ICompStreamsInterface
    {
        bool OpenBulkShim(String port);
        bool CloseBulkShim();
        bool ReadBulkShim(byte[] bytes, ref ulong size);
        bool WriteBulkShim(byte[] bytes, ref ulong size);
        bool ExclusiveBulkLockShim(String port, String key, ulong duration);
        bool ExclusiveBulkUnlockShim(String port, String key);
    }
}

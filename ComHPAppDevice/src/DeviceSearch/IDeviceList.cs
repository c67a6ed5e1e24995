namespace Com.HP.App.Device.DeviceSearch
{
    using System.Collections.Generic;

    /// <summary>
    /// A source of installed print queues.
    /// </summary>
    public abstract class IDeviceList
    {
        /// <summary>
        /// One print queue, by its friendly name; a simulated one talks to a simulated device.
        /// </summary>
        public class DeviceInstance
        {
            public DeviceInstance(string friendlyName, bool isSimulated)
            {
                FriendlyName = friendlyName;
                IsSimulated = isSimulated;
            }

            public string FriendlyName { get; private set; }

            public bool IsSimulated { get; private set; }
        }

        public abstract List<DeviceInstance> GetDeviceInstanceList();
    }
}

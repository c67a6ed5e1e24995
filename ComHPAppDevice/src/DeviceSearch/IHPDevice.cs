namespace Com.HP.App.Device.DeviceSearch
{
    using Com.HP.App.Device.Communication;

    /// <summary>
    /// Kind of device interface, as named by the supported device list.
    /// </summary>
    public enum DeviceType
    {
        ledm,
        plsxml,
        wsstar
    }

    /// <summary>
    /// A device found by LocalDevices, with its communication.
    /// </summary>
    public interface IHPDevice
    {
        IHttpCommunication HttpCommunication { get; set; }

        /// <summary>Reads the device's MAC address into HttpCommunication.MacAddress.</summary>
        void StoreMacAddress();
    }
}

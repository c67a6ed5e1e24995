namespace Com.HP.App.Device.DeviceSearch
{
    using System.Collections.Generic;

    /// <summary>
    /// Finds supported devices among the installed print queues, or by address or port.
    /// </summary>
    public interface ILocalDevices
    {
        IHPDevice GetDeviceBySpoolerPortName(string portName);
        IHPDevice GetDeviceByAddress(string hostNameOrIpAddress);
        IHPDevice GetDeviceByAddressNoDns(string hostNameOrIpAddress);
        IHPDevice GetDevice(string friendlyNameSearch);
        IHPDevice GetDevice(string friendlyNameSearch, DeviceType deviceType);
        List<IHPDevice> FindDevices(SupportedDeviceList deviceListFilter);
    }
}

namespace Com.HP.App.Device.Discovery
{
    /// <summary>
    /// Finds a network device's address from its MAC address.
    /// </summary>
    public interface IDeviceDiscovery
    {
        string GetIPAddress(string macAddress);
        string GetIPv4Address(string macAddress);
        string GetIPv6Address(string macAddress);
    }
}

/*
 * Contract for looking up a printer's friendly name from its driver name, and its MAC, IPv4 and
 * IPv6 addresses from that friendly name.
 */
namespace Com.HP.App.Device.Discovery
{
    public interface IPrinterRegInfo
    {
        string GetFriendlyName(string driverName);
        string GetMacAddress(string printerFriendlyName);
        string GetRegIPv4Address(string printerFriendlyName);
        string GetRegIPv6Address(string printerFriendlyName);
    }
}

/*
 * Lists the discovery SDK calls as an interface; each returns an SDIERR code and hands its results
 * back through out parameters or through a StringBuilder whose capacity the caller passes as
 * bufSize.
 */
using System;
using System.Text;

namespace Com.HP.App.Device.Discovery
{
    /// <summary>
    /// The calls of the discovery SDK that DeviceDiscovery makes.
    /// </summary>
    public interface IRBacabod
    {
        SDIERR Startup(bool openFwApplicationException);
        SDIERR Shutdown(bool closeFwApplicationException);
        SDIERR DiscoverMAC(string addr, string modelFilter, IntPtr pDiscoveryCallback, IntPtr pPrivateData);
        SDIERR GetNumDiscoveredDevices(out int numDevices);
        SDIERR GetIPAddress(int iDeviceIndex, StringBuilder addr, uint bufSize, out uint sizeCopied);
        SDIERR GetIPv6Addresses(int iDeviceIndex, StringBuilder addrList, uint bufSize, out uint numAddresses, out uint numCopied);
    }
}

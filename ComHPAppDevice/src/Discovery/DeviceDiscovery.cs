/*
 * Resolves a device's network address from its MAC address through the m_rBacabod interface. Each
 * lookup method normalizes the MAC with IsValidMAC, calls Startup, DiscoverMAC and
 * GetNumDiscoveredDevices, then reads an address with a two-call pattern: a first call with a null
 * buffer reports the needed length in numCopied, and a second call fills a StringBuilder of that
 * size. GetIPAddress tries IPv4 and falls back to IPv6, while GetIPv4Address and GetIPv6Address
 * each try one family. Once Startup has succeeded, each exit path calls Shutdown; a failed Startup
 * returns null without it.
 */
using System;
using Com.HP.App.HPTools.LogTools;
using System.Text.RegularExpressions;
using System.Text;


namespace Com.HP.App.Device.Discovery
{
    /// <summary>
    /// Discovers the IP address of a device on the network from its MAC address.
    /// </summary>
    public class DeviceDiscovery : IDeviceDiscovery
    {
        private readonly ILogger m_logger;
        private readonly IRBacabod m_rBacabod;

        public DeviceDiscovery(IRBacabod rBacabod, ILogger logger)
        {
            m_logger = logger;
            m_rBacabod = rBacabod;
        } 

        /// <summary>
        /// This function returns a string which is the IP address of a device by passing in the device"s 
        /// MAC address.
        /// </summary>
        /// <param name="macAddress">Device"s MAC address.</param>
        /// <returns>IP Address of the device, or null if it could not be found</returns>
        public string GetIPAddress(string macAddress)
        {
            SDIERR errCode = SDIERR.SDI_SUCCESS;
            string IPAddress = null;

            m_logger.LogInfo(string.Format("Discovering IP address for MAC address {0}", macAddress),
                LogMessageType.Info);

            // IsValidMAC returns the bare 12-digit hex form or an empty string, so an invalid MAC
            // is rejected before any discovery call.
            macAddress = IsValidMAC(macAddress);
            if (String.IsNullOrEmpty(macAddress))
            {
                m_logger.LogError( "MAC address provided is invalid.", LogMessageType.Info);
                return null;
            }

            try
            {
                errCode = m_rBacabod.Startup(true);

                // Returns without Shutdown because Startup did not succeed.
                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("Startup failure. {0}", errCode), LogMessageType.Info);
                    return null;
                }

                errCode = m_rBacabod.DiscoverMAC(macAddress, null, IntPtr.Zero, IntPtr.Zero);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("DiscoverMAC failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                int numDiscoveredDevices = 0;
                errCode = m_rBacabod.GetNumDiscoveredDevices(out numDiscoveredDevices);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("GetNumDiscoveredDevices failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                m_logger.LogInfo(string.Format("{0} devices discovered with MAC address {1}", 
                    numDiscoveredDevices, macAddress), LogMessageType.Info);

                // Discovery succeeded but matched nothing; only device index 0 is queried below,
                // so at least one is needed.
                if (numDiscoveredDevices == 0)
                {
                    m_logger.LogError(string.Format("No device with MAC address {0} found.", macAddress), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                // Perform IPv4 address lookup
                uint numCopied = 0;
                // Size probe: null buffer and length 0, so numCopied reports how many characters
                // the address needs.
                errCode = m_rBacabod.GetIPAddress(0, null, 0, out numCopied);

                switch (errCode)
                {
                    // The probe with no buffer may report either code, and both are taken to mean
                    // numCopied holds the required length.
                    case SDIERR.SDI_NOT_ENOUGH_CHAR_SPACE:
                    case SDIERR.SDI_SUCCESS:
                        m_logger.LogInfo(string.Format("GetIPAddress numCopied {0}", numCopied), LogMessageType.Info);
                        // A zero length means no IPv4 string, leaving IPAddress null so the IPv6
                        // fallback runs.
                        if (numCopied > 0)
                        {
                            uint numCharacters = numCopied;
                            // Buffer sized from the probe; for example, a reported 14 gives
                            // capacity 14 and 14 is passed as its length.
                            StringBuilder strBldr = new StringBuilder((int)numCopied);
                            errCode = m_rBacabod.GetIPAddress(0, strBldr, numCharacters, out numCopied);
                            if (errCode != SDIERR.SDI_SUCCESS)
                            {
                                m_logger.LogError(string.Format("GetIPAddress failure. {0}", errCode), LogMessageType.Info);
                                m_rBacabod.Shutdown(true);
                                return null;
                            }
                            IPAddress = strBldr.ToString();
                            m_logger.LogInfo(string.Format("GetIPAddress returned {0}", IPAddress), LogMessageType.Info);
                        }

                        // Perform IPv6 address lookup if ipv4 not found or invalid.
                        if (String.IsNullOrEmpty(IPAddress) || IPAddress == "0.0.0.0")
                        {
                            // Reached when IPv4 gave nothing or the unassigned address 0.0.0.0.
                            uint numCopiedTable = 0;
                            m_logger.LogInfo("Attempting to aquire an IPV6 address", LogMessageType.Info);
                            // Same size probe for IPv6; numCopiedTable is received but not used
                            // further.
                            errCode = m_rBacabod.GetIPv6Addresses(0, null, 0, out numCopiedTable, out numCopied);

                            // As with IPv4, the no-buffer probe may return the not-enough-space
                            // code, which is accepted here.
                            if ((errCode != SDIERR.SDI_SUCCESS) && (errCode != SDIERR.SDI_NOT_ENOUGH_CHAR_SPACE))
                            {
                                m_logger.LogError(string.Format("GetIPv6Addresses failure. {0}", errCode), LogMessageType.Info);
                                m_rBacabod.Shutdown(true);
                                return null;
                            }

                            m_logger.LogInfo(string.Format("GetIPv6Address numCopied {0}", numCopied), LogMessageType.Info);

                            if (numCopied > 0)
                            {
                                uint numChars = numCopied;
                                StringBuilder strBldr = new StringBuilder((int)numCopied);
                                errCode = m_rBacabod.GetIPv6Addresses(0, strBldr, numChars, out numCopiedTable, out numCopied);
                                if (errCode != SDIERR.SDI_SUCCESS)
                                {
                                    m_logger.LogError(string.Format("GetIPv6Addresses failure. {0}", errCode), LogMessageType.Info);
                                    m_rBacabod.Shutdown(true);
                                    return null;
                                }

                                if (numCopied > 0)
                                {
                                    // The IPv6 result is a space-separated list; only its first
                                    // entry is returned, e.g. "fe80::1 2001:db8::5" gives
                                    // "fe80::1".
                                    var addresses = new System.Collections.Generic.List<string>(strBldr.ToString().Split(' '));
                                    if (addresses.Count > 0)
                                    {
                                        IPAddress = addresses[0];
                                    }
                                    else
                                    {
                                        IPAddress = null;
                                    }
                                }
                            }
                        }

                        break;
                    // Any other code from the IPv4 probe ends the lookup with null.
                    default:
                        m_logger.LogError(string.Format("GetIPAddress failure. {0}", errCode), LogMessageType.Info);
                        m_rBacabod.Shutdown(true);
                        return null;
                }
            }               
            catch (Exception ex)
            {
                // The exception is logged and control falls to the common exit, returning whatever
                // IPAddress held when it was thrown.
                m_logger.LogError(String.Format("Failure getting IP address from MAC address {0}, {1}", 
                    macAddress, ex.Message), LogMessageType.Info);
            }

            m_logger.LogInfo(string.Format("Returned IPAddress {0}", IPAddress), LogMessageType.Debug);
            // Reached after a successful lookup or a caught exception, so Shutdown follows the
            // earlier Startup.
            m_rBacabod.Shutdown(true);
            return IPAddress;
        }   
     
        /// <summary>
        /// This function returns a string which is the IPv4 address of a device by passing in the device"s 
        /// MAC address.
        /// </summary>
        /// <param name="macAddress">Device"s MAC address.</param>
        /// <returns>IPv4 Address of the device, or null if it could not be found</returns>
        public string GetIPv4Address(string macAddress)
        {
            SDIERR errCode = SDIERR.SDI_SUCCESS;
            string IPAddress = null;

            m_logger.LogInfo(string.Format("GetIPv4Address() discovering address for MAC address {0}", macAddress),
                LogMessageType.Info);

            // Same normalization and discovery sequence as GetIPAddress; only the address query
            // after it differs.
            macAddress = IsValidMAC(macAddress);
            if (String.IsNullOrEmpty(macAddress))
            {
                m_logger.LogError("MAC address provided is invalid.", LogMessageType.Info);
                return null;
            }

            try
            {
                errCode = m_rBacabod.Startup(true);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("Startup failure. {0}", errCode), LogMessageType.Info);
                    return null;
                }

                errCode = m_rBacabod.DiscoverMAC(macAddress, null, IntPtr.Zero, IntPtr.Zero);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("DiscoverMAC failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                int numDiscoveredDevices = 0;
                errCode = m_rBacabod.GetNumDiscoveredDevices(out numDiscoveredDevices);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("GetNumDiscoveredDevices failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                m_logger.LogInfo(string.Format("{0} devices discovered with MAC address {1}", 
                    numDiscoveredDevices, macAddress), LogMessageType.Info);

                if (numDiscoveredDevices == 0)
                {
                    m_logger.LogError(string.Format("No device with MAC address {0} found.", macAddress), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                m_logger.LogInfo("GetIPv4Address() trying IPV4", LogMessageType.Info);

                uint numCopied = 0;
                // IPv4 size probe with a null buffer.
                errCode = m_rBacabod.GetIPAddress(0, null, 0, out numCopied);
                m_logger.LogInfo(string.Format("GetIPv4Address numCopied {0}", numCopied), LogMessageType.Info);

                // Unlike GetIPAddress, only the not-enough-space code continues; a SUCCESS probe
                // is logged below and the method returns null.
                if (errCode == SDIERR.SDI_NOT_ENOUGH_CHAR_SPACE && numCopied > 0)
                {
                    uint numCharacters = numCopied;
                    StringBuilder strBldr = new StringBuilder((int)numCopied);
                    errCode = m_rBacabod.GetIPAddress(0, strBldr, numCharacters, out numCopied);

                    if (errCode == SDIERR.SDI_SUCCESS)
                    {
                        IPAddress = strBldr.ToString();
                    }

                    if (String.IsNullOrEmpty(IPAddress) || IPAddress == "0.0.0.0")
                    {
                        IPAddress = null;
                    }
                }
                else
                {
                    // Covers both an unexpected error code and a zero length; IPAddress stays
                    // null.
                    m_logger.LogInfo(string.Format("GetIPAddress returned Err {0}", errCode), LogMessageType.Info);
                }
            }
            catch (Exception ex)
            {
                // Logged only; execution continues to Shutdown and returns the current IPAddress,
                // usually null.
                m_logger.LogError(String.Format("Failure getting IP addresses from MAC address {0}, {1}", 
                    macAddress, ex.Message), LogMessageType.Info);
            }

            m_logger.LogInfo(
                string.Format("Returned address for GetIPv4Address: {0}", IPAddress), LogMessageType.Debug);
            // Reached on success, on a null result and after a caught exception alike.
            m_rBacabod.Shutdown(true);

            return IPAddress;
        }

        /// <summary>
        /// This function returns a string which is the IPv6 address of a device by passing in the device"s 
        /// MAC address.
        /// </summary>
        /// <param name="macAddress">Device"s MAC address.</param>
        /// <returns>IPv6 Address of the device, or null if it could not be found</returns>
        public string GetIPv6Address(string macAddress)
        {
            SDIERR errCode = SDIERR.SDI_SUCCESS;
            string IPAddress = null;

            m_logger.LogInfo(
                string.Format("GetIPv6Address() discovering IP address for MAC address {0}",
                macAddress), LogMessageType.Info);

            macAddress = IsValidMAC(macAddress);
            if (String.IsNullOrEmpty(macAddress))
            {
                m_logger.LogError("MAC address provided is invalid.", LogMessageType.Info);
                return null;
            }

            try
            {
                errCode = m_rBacabod.Startup(true);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("Startup failure. {0}", errCode), LogMessageType.Info);
                    return null;
                }

                errCode = m_rBacabod.DiscoverMAC(macAddress, null, IntPtr.Zero, IntPtr.Zero);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("DiscoverMAC failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                int numDiscoveredDevices = 0;
                errCode = m_rBacabod.GetNumDiscoveredDevices(out numDiscoveredDevices);

                if (errCode != SDIERR.SDI_SUCCESS)
                {
                    m_logger.LogError(string.Format("GetNumDiscoveredDevices failure. {0}", errCode), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                m_logger.LogInfo(string.Format("{0} devices discovered with MAC address {1}", 
                    numDiscoveredDevices, macAddress), LogMessageType.Info);

                if (numDiscoveredDevices == 0)
                {
                    m_logger.LogError(string.Format("No device with MAC address {0} found.", macAddress), LogMessageType.Info);
                    m_rBacabod.Shutdown(true);
                    return null;
                }

                // Perform IPv6 address lookup
                uint numCopiedTable = 0;
                uint numCopied = 0;
                m_logger.LogInfo("Attempting to aquire an IPV6 address", LogMessageType.Info);
                // IPv6 size probe; numCopied gives the length of the whole space-separated address
                // list.
                errCode = m_rBacabod.GetIPv6Addresses(0, null, 0, out numCopiedTable, out numCopied);
                m_logger.LogInfo(string.Format("GetIPv6Address numCopied {0}", numCopied), LogMessageType.Info);

                // Continues for any code except SDI_NO_V6_ADDRESSES as long as a positive length
                // was reported.
                if (errCode != SDIERR.SDI_NO_V6_ADDRESSES && numCopied > 0)
                {
                    uint numChars = numCopied;
                    StringBuilder strBldr = new StringBuilder((int)numCopied);
                    errCode = m_rBacabod.GetIPv6Addresses(0, strBldr, numChars, out numCopiedTable, out numCopied);

                    // The filling call must return SUCCESS and copy characters; otherwise
                    // IPAddress stays null.
                    if (errCode == SDIERR.SDI_SUCCESS && numCopied > 0)
                    {
                        // Returns only the first space-separated address.
                        var addresses = new System.Collections.Generic.List<string>(strBldr.ToString().Split(' '));
                        if (addresses.Count > 0)
                        {
                            IPAddress = addresses[0];
                        }
                        else
                        {
                            IPAddress = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(String.Format("Failure getting IP addresses from MAC address {0}, {1}", 
                    macAddress, ex.Message), LogMessageType.Info);
            }

            m_logger.LogInfo(
                string.Format("Returned address for GetIPv6Address: {0}", IPAddress), LogMessageType.Debug);
            m_rBacabod.Shutdown(true);

            return IPAddress;
        }

        /// <summary>
        /// Runs regex on the given string and if it is a mac address, strips - and : and returns the format.
        /// </summary>
        /// <param name="macAddress">String to check</param>
        /// <returns>the stripped mac if it was confirmed, else the last (partial) match or an empty string</returns>
        public string IsValidMAC(string macAddress)
        {
            // Returned unchanged when the input is null or empty.
            string outMac = "";

            if (!String.IsNullOrEmpty(macAddress))
            {
                // Dash form, e.g. "00-1A-2B-3C-4D-5E". Anchored only at the end, so extra leading
                // text is allowed and only the trailing 17 characters count.
                Regex regex = new Regex(@"([0-9a-fA-F][0-9a-fA-F]-){5}([0-9a-fA-F][0-9a-fA-F]$)", RegexOptions.IgnoreCase);
                Match m = regex.Match(macAddress);
                // Group 0 is the whole match, or an empty string when there is none.
                outMac = m.Groups[0].Value;

                // A match of this pattern is always 17 characters, so this is true exactly when it
                // matched; "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E".
                if (outMac.Length == 17)
                {
                    return outMac.Replace("-", "");
                }

                // Colon form, checked only after the dash form fails, with the same end anchoring.
                regex = new Regex(@"([0-9a-fA-F][0-9a-fA-F]:){5}([0-9a-fA-F][0-9a-fA-F]$)", RegexOptions.IgnoreCase);
                m = regex.Match(macAddress);
                outMac = m.Groups[0].Value;

                if (outMac.Length == 17)
                {
                    return outMac.Replace(":", "");
                }

                // Plain 12-hex-digit form. A longer hex run matches its last 12 digits, e.g.
                // "FF001A2B3C4D5E" gives "001A2B3C4D5E".
                regex = new Regex(@"([0-9a-fA-F][0-9a-fA-F]){5}([0-9a-fA-F][0-9a-fA-F]$)", RegexOptions.IgnoreCase);
                m = regex.Match(macAddress);
                outMac = m.Groups[0].Value;

                if (outMac.Length == 12)
                {
                    return outMac;
                }
            }

            // Each successful match is exactly 17 or 12 characters, so falling through means none
            // matched and outMac is empty here.
            return outMac;
        }        
    }
}

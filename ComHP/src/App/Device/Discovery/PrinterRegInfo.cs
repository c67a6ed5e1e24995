/*
 * Maps Windows print queues to the network details of their ports by reading HKEY_LOCAL_MACHINE
 * through the injected IRegistry. GetFriendlyName compares a driver name with each queue's
 * "Printer Driver" value to pick one queue, and asks the user with InstanceFinderUI when several
 * queues match. The address and MAC lookups start from a queue name and read that queue's "Port"
 * value. That port name selects a subkey under the HP Standard TCP/IP Port monitor and, if that
 * yields nothing, under the Microsoft Standard TCP/IP Port monitor. Each lookup returns null when
 * neither monitor gives a usable value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPTools.Registry;
using Com.HP.EVRARIA.EWSLauncherUI;
using System.Windows.Forms;
using System.Net;

namespace Com.HP.App.Device.Discovery
{
    /// <summary>
    /// Keeps no registry data between calls; each lookup rereads the registry, and the only state
    /// is the mock switch and the last mock result.
    /// </summary>
    public class PrinterRegInfo : IPrinterRegInfo
    {
        /// <summary>
        /// Paths are relative to HKEY_LOCAL_MACHINE; each queue is a subkey named after its
        /// friendly name, holding the "Port" and "Printer Driver" values read below.
        /// </summary>
        private readonly string PrintersRegPath = @"System\CurrentControlSet\Control\Print\Printers";
        /// <summary>
        /// Port subkeys under each monitor are named after the port, so a queue's Port value is
        /// appended to these paths; lookups read the HP monitor before the Microsoft one.
        /// </summary>
        private readonly string HPPortMonitorRegPath = @"System\CurrentControlSet\Control\Print\Monitors\HP Standard TCP/IP Port\Ports";
        private readonly string MSPortMonitorRegPath = @"System\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports";

        private IRegistry m_registry;
        /// <summary>
        /// Test switch: when true, GetFriendlyName records the matching queues in _result instead
        /// of opening InstanceFinderUI.
        /// </summary>
        private bool _usingMock = false;
        /// <summary>
        /// Last mock-mode result; it is written only when several queues share a driver, and it
        /// stays unchanged until the next such call.
        /// </summary>
        private string _result = string.Empty;

        public PrinterRegInfo(IRegistry registry)
        {
            // Rejecting a missing registry here lets every later lookup call m_registry without
            // its own check.
            if (registry == null)
            {
                throw new NullReferenceException("registry parameter cannot be null");
            }
            m_registry = registry;
        }

        /// <summary>
        /// Builds one dialog row per non-empty queue name, pairing it with the driver name and a
        /// local-connection flag; null or empty names are dropped, so the list can be shorter than
        /// the input.
        /// </summary>
        private List<CListRow> CreateDisplayList(List<string> friendlyNames, string driverName) 
        {
            List<CListRow> rowsList = new List<CListRow>();
            foreach (string friendlyName in friendlyNames)
            {
                if (friendlyName != null && friendlyName.Length > 0)
                {
                    // Path.Combine joins with a backslash, so the result is the queue's own subkey
                    // under the Printers key.
                    string regPrinterPath = Path.Combine(PrintersRegPath, friendlyName);
                    string portName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "Port");
                    bool supportsLocalConnection = !portName.Contains("USB") && !portName.Contains("DOT4");
                    CListRow row = new CListRow(friendlyName, driverName, supportsLocalConnection);
                    rowsList.Add(row);
                }
            }
            return rowsList;
        }

        /// <summary>
        /// No match returns the empty string and one match returns that queue's name. With several
        /// matches, the user chooses through InstanceFinderUI; in mock mode the method returns the
        /// empty string after recording the candidates in _result.
        /// </summary>
        public string GetFriendlyName(string driverName)
        {
            DebugOutput.WriteLine("Retrieving port for driver name: {0}", (int)DebugOutput.Verbosity.Verbose, driverName);

            string friendlyName = string.Empty; // set a default value
            List<string> printersPerDriver = new List<string>();
            // Subkey names are the queue friendly names; the full list is read once and each queue
            // is probed separately.
            List<string> printers = m_registry.GetSubKeyNames(RegistryHive.LocalMachine, PrintersRegPath); // get all printer names

            foreach (var printer in printers)
            {
                // Get driverName from registry
                string regPrinterPath = Path.Combine(PrintersRegPath, printer);
                string driverVal = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "Printer Driver");
                // String.Equals is an exact, case-sensitive comparison; a queue with no driver
                // value reads as null and is skipped rather than compared.
                if (driverVal != null && driverVal.Equals(driverName))
                {
                    printersPerDriver.Add(printer);
                }
            }
            if (printersPerDriver.Count == 1)
            {
                friendlyName = printersPerDriver[0];
            }
            else if (printersPerDriver.Count > 1)
            {
                // Example: queues "A" and "B" sharing the driver leave _result as "Launch
                // InstanceFinderUIAB", with no separators, while friendlyName stays empty.
                if (_usingMock)
                {
                    _result = "Launch InstanceFinderUI";
                    foreach (string printerName in printersPerDriver)
                    {
                        if (printerName != null && printerName.Length > 0)
                        {
                            _result += printerName;
                        }
                    }
                }
                else
                {
                    InstanceFinderUI form = new InstanceFinderUI(null);
                    // Rows are assigned before ShowDialog runs, and the chosen queue name is read
                    // back from _selection afterwards.
                    form._displayList = CreateDisplayList(printersPerDriver, driverName);
                    DebugOutput.WriteLine("Launch: InstanceFinderUI created, now showing UI", (int)DebugOutput.Verbosity.Detailed);

                    DialogResult result = form.ShowDialog();
                    // Any result other than Cancel counts as a choice, and _selection is read
                    // before the form is closed and disposed.
                    if (result != DialogResult.Cancel)
                    {
                        DebugOutput.WriteLine("InstanceFinderUI: cancel was not clicked", (int)DebugOutput.Verbosity.Detailed);
                        friendlyName = form._selection;
                        form.Close();
                        form.Dispose();
                    }
                    else
                    {
                        form.Dispose();
                        // Cancellation comes back as the literal string "Cancel", so callers must
                        // test for it before treating the result as a queue name.
                        return "Cancel";
                    }
                }
            }

            return friendlyName;
        }

        /// <summary>
        /// Follows the queue's port to the HP monitor first and then the Microsoft monitor; the
        /// result is null when the queue has no Port value or neither monitor holds a parsable
        /// address.
        /// </summary>
        public string GetRegIPv4Address(string printerFriendlyName)
        {
            DebugOutput.WriteLine("Retrieving IPv4 address for printer friendly name: {0}", (int)DebugOutput.Verbosity.Verbose, printerFriendlyName);

            string regPrinterPath = Path.Combine(PrintersRegPath, printerFriendlyName);
            string portName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "Port");

            DebugOutput.WriteLine("Port name: {0}", (int)DebugOutput.Verbosity.Detailed, portName);

            // Stays null when the Port value is missing, and in that case neither monitor is read.
            string ipAddress = null;

            if (portName != null)
            {
                ipAddress = GetIPv4AddressFromHPPortMonitor(portName);

                if (ipAddress == null)
                {
                    ipAddress = GetIPv4AddressFromMSPortMonitor(portName);
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Uses the same two-step port lookup as GetRegIPv4Address, but reads the multi-string
        /// IPV6AddressEx values instead.
        /// </summary>
        public string GetRegIPv6Address(string printerFriendlyName)
        {
            DebugOutput.WriteLine("Retrieving IPv6 address for printer friendly name: {0}", (int)DebugOutput.Verbosity.Verbose, printerFriendlyName);

            string regPrinterPath = Path.Combine(PrintersRegPath, printerFriendlyName);
            string portName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "Port");

            DebugOutput.WriteLine("Port name: {0}", (int)DebugOutput.Verbosity.Detailed, portName);

            string ipAddress = null;

            if (portName != null)
            {
                ipAddress = GetIPv6AddressFromHPPortMonitor(portName);

                if (ipAddress == null)
                {
                    ipAddress = GetIPv6AddressFromMSPortMonitor(portName);
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Uses the same port-to-monitor fallback; the HP result wins whenever it is non-null, so
        /// the Microsoft monitor is read only when the HP subkey has neither HWAddress nor
        /// DeviceGUID.
        /// </summary>
        public string GetMacAddress(string printerFriendlyName)
        {
            DebugOutput.WriteLine("Retrieving port for printer friendly name: {0}", (int)DebugOutput.Verbosity.Verbose, printerFriendlyName);

            string regPrinterPath = Path.Combine(PrintersRegPath, printerFriendlyName);
            string portName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "Port");

            DebugOutput.WriteLine("Port name: {0}", (int)DebugOutput.Verbosity.Detailed, portName);

            string macAddress = null;

            if (portName != null)
            {
                macAddress = GetMacAddressFromHPPortMonitor(portName);

                if (macAddress == null)
                {
                    macAddress = GetMacAddressFromMSPortMonitor(portName);
                }
            }

            return macAddress;
        }

        private string GetIPv4AddressFromHPPortMonitor(string portName)
        {
            string regPrinterPath = Path.Combine(HPPortMonitorRegPath, portName);
            string ipAddress;

            // Get Ip address from registry
            ipAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "IPAddress");
            DebugOutput.WriteLine("IPv4 address from registry: {0}", (int)DebugOutput.Verbosity.Detailed, ipAddress);

            IPAddress parsedIpAddress;

            // Empty and unparsable values both become null, which makes the caller fall back to
            // the Microsoft monitor; a valid value is returned exactly as stored, not in
            // IPAddress's normalized form.
            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = null;
            }
            else if (!IPAddress.TryParse(ipAddress, out parsedIpAddress))
            {
                DebugOutput.WriteLine("IP address from registry is invalid", (int)DebugOutput.Verbosity.Detailed);
                ipAddress = null;
            }

            return ipAddress;
        }

        /// <summary>
        /// Returns the first IPV6AddressEx entry that parses, in registry order; for example,
        /// entries "junk", "fe80::1" and "2001:db8::2" yield "fe80::1".
        /// </summary>
        private string GetIPv6AddressFromHPPortMonitor(string portName) 
        {
            string regPrinterPath = Path.Combine(HPPortMonitorRegPath, portName);
            string ipv6Address = null;

            // Get Ip address from registry
            string[] ipv6addresses = null;
            try
            {
                ipv6addresses = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regPrinterPath, "IPV6AddressEx").ToArray();
                if (ipv6addresses != null)
                {
                    foreach (string ipv6 in ipv6addresses) 
                    {
                        DebugOutput.WriteLine("IPV6 address from registry: {0}", (int)DebugOutput.Verbosity.Detailed, ipv6);

                        IPAddress parsedIpAddress;
                        // check and see if there is an IPv6 address
                        if (IPAddress.TryParse(ipv6, out parsedIpAddress))
                        {
                            DebugOutput.WriteLine("IPV6 address from registry is valid: {0}", (int)DebugOutput.Verbosity.Detailed, ipv6.ToString());
                            ipv6Address = ipv6; // pick the first one
                            break;
                        }
                    }
                }
                else 
                {
                    DebugOutput.WriteLine("IPv6RegAddresses are not available", (int)DebugOutput.Verbosity.Detailed);
                    ipv6Address = null;
                }
            }
            catch (System.Exception e)
            {
                DebugOutput.WriteLine("GetIPv6AddressFromHPPortMonitor exception: {0}", (int)DebugOutput.Verbosity.Detailed, e.ToString());
                ipv6Address = null;
            }

            return ipv6Address;
        }

        /// <summary>
        /// Prefers HWAddress and falls back to the DeviceGUID value, returned unchanged; null is
        /// returned only when both are null or empty.
        /// </summary>
        private string GetMacAddressFromHPPortMonitor(string portName)
        {
            string regPrinterPath = Path.Combine(HPPortMonitorRegPath, portName);
            string macAddress;

            // Get Mac address from registry
            macAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "HWAddress");
            DebugOutput.WriteLine("MAC address using HWAddress: {0}", (int)DebugOutput.Verbosity.Detailed, macAddress);

            if (string.IsNullOrEmpty(macAddress))
            {
                // If Mac address cannot be found using HWAddress, then use DeviceGUID.
                macAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "DeviceGUID");
                DebugOutput.WriteLine("MAC address using DeviceGUID: {0}", (int)DebugOutput.Verbosity.Detailed, macAddress);

                if (string.IsNullOrEmpty(macAddress))
                {
                    macAddress = null;
                }
            }

            return macAddress;
        }

        /// <summary>
        /// Mirrors GetIPv4AddressFromHPPortMonitor under the Microsoft monitor's port subkey; its
        /// null result is the caller's final answer.
        /// </summary>
        private string GetIPv4AddressFromMSPortMonitor(string portName)
        {
            string regPrinterPath = Path.Combine(MSPortMonitorRegPath, portName);
            string ipAddress;

            // Get Ip address from registry
            ipAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "IPAddress");
            DebugOutput.WriteLine("IPv4 address from registry: {0}", (int)DebugOutput.Verbosity.Detailed, ipAddress);

            IPAddress parsedIpAddress;

            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = null;
            }
            else if (!IPAddress.TryParse(ipAddress, out parsedIpAddress))
            {
                DebugOutput.WriteLine("IP address from registry is invalid", (int)DebugOutput.Verbosity.Detailed);
                ipAddress = null;
            }

            return ipAddress;
        }

        /// <summary>
        /// Mirrors the HP IPv6 reader under the Microsoft monitor path, with the same
        /// first-parsable-entry rule and the same exception-to-null handling.
        /// </summary>
        private string GetIPv6AddressFromMSPortMonitor(string portName)
        {
            string regPrinterPath = Path.Combine(MSPortMonitorRegPath, portName);
            string ipv6Address = null;

            // Get Ip address from registry
            string[] ipv6addresses = null;
            try
            {
                ipv6addresses = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regPrinterPath, "IPV6AddressEx").ToArray();
                if (ipv6addresses != null)
                {
                    foreach (string ipv6 in ipv6addresses)
                    {
                        DebugOutput.WriteLine("IPV6 address from registry: {0}", (int)DebugOutput.Verbosity.Detailed, ipv6);

                        IPAddress parsedIpAddress;
                        // check and see if there is an IPv6 address
                        if (IPAddress.TryParse(ipv6, out parsedIpAddress))
                        {
                            DebugOutput.WriteLine("IPV6 address from registry is valid: {0}", (int)DebugOutput.Verbosity.Detailed, ipv6.ToString());
                            ipv6Address = ipv6; // pick the first one
                            break;
                        }
                    }
                }
                else
                {
                    DebugOutput.WriteLine("IPv6RegAddresses are not available", (int)DebugOutput.Verbosity.Detailed);
                    ipv6Address = null;
                }
            }
            catch (System.Exception e)
            {
                DebugOutput.WriteLine("GetIPv6AddressFromMSPortMonitor exception: {0}", (int)DebugOutput.Verbosity.Detailed, e.ToString());
                ipv6Address = null;
            }

            return ipv6Address;
        }

        /// <summary>
        /// Applies the same HWAddress-then-DeviceGUID rule as the HP version to the Microsoft
        /// monitor's port subkey.
        /// </summary>
        private string GetMacAddressFromMSPortMonitor(string portName)
        {
            string regPrinterPath = Path.Combine(MSPortMonitorRegPath, portName);
            string macAddress;

            // Get Mac address from registry
            macAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "HWAddress");
            DebugOutput.WriteLine("MAC address using HWAddress: {0}", (int)DebugOutput.Verbosity.Detailed, macAddress);

            if (string.IsNullOrEmpty(macAddress))
            {
                // If Mac address cannot be found using HWAddress, then use DeviceGUID.
                macAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPrinterPath, "DeviceGUID");
                DebugOutput.WriteLine("MAC address using DeviceGUID: {0}", (int)DebugOutput.Verbosity.Detailed, macAddress);

                if (string.IsNullOrEmpty(macAddress))
                {
                    macAddress = null;
                }
            }

            return macAddress;
        }
        /// <summary>
        /// Set this to true before calling GetFriendlyName to keep the dialog from opening; tests
        /// then read testResultString.
        /// </summary>
        public bool usingMock
        {
            get { return _usingMock; }
            set { _usingMock = value; }
        }

        /// <summary>
        /// Holds the empty string until a multi-match lookup has run in mock mode; after that it
        /// returns the string from the most recent such lookup.
        /// </summary>
        public string testResultString
        {
            get { return _result; }
        }
    }
}

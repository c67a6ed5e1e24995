using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Xml;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.Discovery;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.Device.HPHTTPProxy.HPStreams;
using Com.HP.App.HPTools.LogTools;
using Com.HP.App.HPTools.Registry;

namespace Com.HP.App.Device.DeviceSearch
{
    public class LocalDevices : ILocalDevices
    {
        #region Constants
        private const string REG_DRIVER_NAME_STR = "driverName";
        private const string REG_PORT_NAME_STR = "portName";
        private const string PORT_PREFIX_USB = "USB";
        private const string PORT_PREFIX_DOT4 = "DOT4";
        private const string PORT_PREFIX_WSD = "WSD";
        private const string REG_FRIENDLY_NAME_STR = "FriendlyName";
        private const string REG_WSD_LOCATION_INFO_STR = "LocationInformation";
        private const string REG_HOST_NAME_STR = "HostName";
        private const string REG_PORT_IPV4_ADDR_STR = "IPAddress";
        private const string REG_PORT_IPV6_ADDR_EX_STR = "IPV6AddressEx";
        private const string REG_PORT_HW_ADDR_STR = "HWAddress";
        private const string REG_PORT_GUID_STR = "DeviceGUID";
        private const string REG_UPD_HISTORY_STR = "HistoryLength";
        private const string REG_UPD_SIM_STR = "IsCommonLibDeviceSimulated";
        private const string REG_XML_MODEL_NAME_NODE = "/print-path/device/model";
        private const string REG_XML_IP_ADDR_NODE = "/print-path/attributes/attribute[name='IPAddress']/value-string";
        #endregion Constants

        #region Memeber Variables
        /// <summary> The logging interface to use </summary>
        private readonly ILogger m_logger;

        /// <summary> The local printers search object to use </summary>
        private readonly IDeviceList m_deviceList;

        /// <summary>The interface for reading and writing to the Windows regsitry.</summary>
        private IRegistry m_registry;

        /// <summary> The number of UPD targets installed. </summary>
        private uint m_numUpdTargets;
        #endregion Memeber Variables

        #region Construction / Destruction
        public LocalDevices(ILogger logger, IRegistry registry, IDeviceList deviceList)
        {
            m_logger = logger;
            m_registry = registry;
            m_deviceList = deviceList;
            m_numUpdTargets = 0;

            // register callback to accept all certificates
            ServicePointManager.ServerCertificateValidationCallback += AcceptAllCertificatePolicy;
        }
        #endregion Construction / Destruction

        #region Public Methods
        /// <summary>
        /// Creates an IHPDevice given a spooler port name of an installed device.  The device must be installed to be found by this method.
        /// </summary>
        /// <param name="portName">Print queue port name of the installed device</param>
        /// <returns>IHPDevice object</returns>
        public IHPDevice GetDeviceBySpoolerPortName(string portName)
        {
            SupportedDeviceList deviceListFilter = RetrieveDeviceListResource;

            DeviceObject ledmClass = null;
            DeviceObject plsxmlClass = null;
            DeviceObject wsstarClass = null;

            // Determine the device class names for each supported deviceGroup.type
            foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
            {
                if (deviceGroup.type == DeviceType.ledm)
                {
                    ledmClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("LEDM Device class name: {0}", ledmClass.@class), LogMessageType.Info);
                }
                if (deviceGroup.type == DeviceType.plsxml)
                {
                    plsxmlClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("PLS-XML Device class name: {0}", plsxmlClass.@class), LogMessageType.Info);
                }
                if (deviceGroup.type == DeviceType.wsstar)
                {
                    wsstarClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("WS* Device class name: {0}", wsstarClass.@class), LogMessageType.Info);
                }
            }

            IHPDevice newDevice = null;

            IHttpProxy httpProxy = new HttpProxy(m_logger);

            // Create Windows API and Wrapper managed code for Composite streams
            ICompStreamsInterface compStreamIntf = GetCompStreamsInterface();

            CompositeStream compStream = new CompositeStream(m_logger, compStreamIntf);
            IHttpCommunication httpCommunication = new HttpCompUSBCommunication(m_logger, compStream, httpProxy)
            {
                ConnectionType = DeviceConnectionType.USB,
                PortName = portName
            };

            HttpResponse httpResponse = httpCommunication.HttpGetRequest(new HttpRequest("/DevMgmt/DiscoveryTree.xml"), false);
            if (httpResponse.ResponseCode.Equals("200"))
            {
                // Obtain the assembly based on the AssemblyQualifiedName and create an instance of
                // the device class, casting it to an IHPDevice object.
                Assembly assembly = Assembly.Load(ledmClass.assembly);
                Type type = assembly.GetType(ledmClass.@class);
                newDevice = (IHPDevice)Activator.CreateInstance(type, new object[] { m_logger });
                newDevice.HttpCommunication = httpCommunication;
            }
            return newDevice;
        }

        /// <summary>
        /// Creates an IHPDevice given an IP address or hostname of an installed or uninstalled device.  First, attempts to use
        /// a Dns host lookup, then falls back to the input as given.  This method is not supported for WSD devices because a valid port name is required.
        /// </summary>
        /// <param name="hostNameOrIpAddress">IP address or hostname of the device</param>
        /// <returns>IHPDevice object</returns>
        public IHPDevice GetDeviceByAddress(string hostNameOrIpAddress)
        {
            IHPDevice retDevice = null;

            try
            {
                retDevice = InternalGetDeviceByAddress(hostNameOrIpAddress, true);
            }
            catch (Exception ex)
            {
                m_logger.LogInfo(string.Format("Could not create IHPDevice using DNS. Exception: {0}", ex.Message), LogMessageType.Info);
                retDevice = null;
            }

            // if we didn't find a device with DNS, try without DNS
            if (retDevice == null)
            {
                m_logger.LogInfo("Could not create IHPDevice using DNS, trying without DNS", LogMessageType.Info);
                retDevice = InternalGetDeviceByAddress(hostNameOrIpAddress, false);
            }
            return retDevice;
        }

        public IHPDevice GetDeviceByAddressNoDns(string hostNameOrIpAddress)
        {
            IHPDevice retDevice = null;

            try
            {
                retDevice = InternalGetDeviceByAddress(hostNameOrIpAddress, false);
            }
            catch (Exception ex)
            {
                m_logger.LogInfo(string.Format("Could not create IHPDevice. Exception: {0}", ex.Message), LogMessageType.Info);
                retDevice = null;
            }

            return retDevice;
        }

        private IHPDevice InternalGetDeviceByAddress(string hostNameOrIpAddress, bool useDns)
        {
            IPHostEntry entry = null;

            // resolve host name if we should
            if (useDns)
            {
                try
                {
                    entry = Dns.GetHostEntry(hostNameOrIpAddress);
                }
                catch (Exception ex)
                {
                    m_logger.LogError(string.Format("Could not resolve address: {0}, {1}", hostNameOrIpAddress, ex.Message), LogMessageType.Info);
                }
            }

            // if we resolved host name such that we can continue, store address list
            // otherwise, assume we got an IPv4 address
            List<string> addrList = new List<string>();
            if (entry == null)
            {
                addrList.Add(hostNameOrIpAddress);
            }
            else
            {
                foreach (IPAddress ip in entry.AddressList)
                {
                    addrList.Add(ip.ToString());
                }
            }

            // create composite parts
            IRBacabod rbacabod = new RBacabodMarshaller();
            IDeviceDiscovery discovery = new DeviceDiscovery(rbacabod, m_logger);
            TlsStream tlsStream = new TlsStream(m_logger);
            TcpStream tcpStream = new TcpStream(m_logger, 8080);
            IHttpProxy httpProxy = new HttpProxy(m_logger);
            const string LEDM_DISCOVERY_TREE_PATH = "/DevMgmt/DiscoveryTree.xml";

            // create communication object
            HttpWebCommunication httpCommunication =
                    new HttpWebCommunication(m_logger, discovery, tlsStream, tcpStream, httpProxy)
                    {
                        ConnectionType = DeviceConnectionType.Network,
                        AddressList = addrList
                    };
            m_logger.LogInfo("HttpWebCommunication object created", LogMessageType.Info);

            // Create a filter that can be used to extract a specific printer.
            SupportedDeviceList deviceListFilter = RetrieveDeviceListResource;

            DeviceObject ledmClass = null;
            DeviceObject plsxmlClass = null;
            DeviceObject wsstarClass = null;

            // Determine the device class names for each supported deviceGroup.type
            foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
            {
                if (deviceGroup.type == DeviceType.ledm)
                {
                    ledmClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("LEDM Device class name: {0}", ledmClass.@class), LogMessageType.Info);
                }
                if (deviceGroup.type == DeviceType.plsxml)
                {
                    plsxmlClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("PLS-XML Device class name: {0}", plsxmlClass.@class), LogMessageType.Info);
                }
                if (deviceGroup.type == DeviceType.wsstar)
                {
                    wsstarClass = deviceGroup.DeviceObject;
                    m_logger.LogInfo(string.Format("WS* Device class name: {0}", wsstarClass.@class), LogMessageType.Info);
                }
            }

            IHPDevice newDevice = null; // The device instance that is created.

            httpCommunication.TcpPort = 8080;

            // Use the device addr to get't the device discovery tree.
            // Only need LEDM or WSStar here, since this method tries both default ports
            HttpResponse httpResponse = httpCommunication.HttpGetRequest(new HttpRequest(LEDM_DISCOVERY_TREE_PATH), false);

            if (httpResponse.ResponseCode.Equals("200"))
            {
                // Obtain the assembly based on the AssemblyQualifiedName and create an instance of
                // the device class, casting it to an IHPDevice object.
                m_logger.LogInfo(string.Format("Response was 200, attempting to load {0} assembly", ledmClass.assembly), LogMessageType.Info);
                Assembly assembly = Assembly.Load(ledmClass.assembly);
                m_logger.LogInfo(string.Format("Assembly loaded.  Getting type {0} from assembly. Attempting to create class from type.", ledmClass.@class), LogMessageType.Info);
                Type type = assembly.GetType(ledmClass.@class);
                newDevice = (IHPDevice)Activator.CreateInstance(type, new object[] { m_logger });
                m_logger.LogInfo("LEDM device object created", LogMessageType.Info);
                newDevice.HttpCommunication = httpCommunication;
                newDevice.StoreMacAddress();
            }
            else if (httpResponse.ResponseCode.Equals("404") || httpResponse.ResponseCode.Equals("904")) // not found or no response
            {
                m_logger.LogInfo("LEDM device object could not be created", LogMessageType.Info);
                // This code supports IPv6 as it is passed the IPv6 address check the error codes
                newDevice = TryWsStarConnectionToDevice(hostNameOrIpAddress, httpCommunication, wsstarClass, out httpResponse);

                // Fall back to PLS-XML if both WS* and LEDM discovery Present both failed.
                if (newDevice == null)
                {
                    httpCommunication.TcpPort = 80;
                    httpResponse = httpCommunication.HttpGetRequest(new HttpRequest("/hp/device/product_information.xml"), false);
                    if (httpResponse.ResponseCode.Equals("200"))
                    {
                        // Obtain the assembly based on the AssemblyQualifiedName and create an instance of
                        // the device class, casting it to an IHPDevice object.
                        Assembly assembly = Assembly.Load(plsxmlClass.assembly);
                        Type type = assembly.GetType(plsxmlClass.@class);
                        newDevice = (IHPDevice)Activator.CreateInstance(type, new object[] { m_logger });
                        m_logger.LogInfo("PLS-XML device object created", LogMessageType.Info);
                        newDevice.HttpCommunication = httpCommunication;
                        newDevice.StoreMacAddress();
                    }
                    else
                    {
                        m_logger.LogError("No device object created", LogMessageType.Info);
                    }
                }
            }

            if (!httpResponse.ResponseCode.Equals("200"))
            {
                throw new HttpCommunicationException(httpResponse);
            }

            return newDevice;
        }

        /// <summary>
        /// Creates an IHPDevice for the installed device with the given print queue friendly name, using the
        /// supported device list to determine the device type.
        /// </summary>
        /// <param name="friendlyNameSearch">Print queue friendly name of the installed device</param>
        /// <returns>IHPDevice object, or null if no supported device was found</returns>
        public IHPDevice GetDevice(string friendlyNameSearch)
        {
            // Create a filter that can be used to extract a specific printer.
            SupportedDeviceList deviceListFilter = RetrieveDeviceListResource;
            if (deviceListFilter != null)
            {
                IHPDevice newDevice = null;

                List<IDeviceList.DeviceInstance> devInstanceList = m_deviceList.GetDeviceInstanceList();
                devInstanceList.ForEach((devInstance) =>
                    {
                        if (devInstance.FriendlyName.Equals(friendlyNameSearch))
                        {
                            m_logger.LogInfo(string.Format("Looking for matching supported discrete driver instances for: {0}", devInstance.FriendlyName), LogMessageType.Info);

                            // Next query for the a specific supported driver + port name combo to obtain the device connection type
                            // and port name.
                            foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
                            {
                                if (deviceGroup.DriverNames != null)
                                {
                                    foreach (string driverName in deviceGroup.DriverNames)
                                    {
                                        //
                                        // Obtain the Driver Name from the registry for this device, which needs to match the driver name found
                                        // in the supported device list for this device to be supported.
                                        //
                                        // HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers\HP LaserJet 8500DN\DsSpooler
                                        string regDsSpoolerPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\DsSpooler", devInstance.FriendlyName);
                                        string regDriverName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_DRIVER_NAME_STR);
                                        if (regDriverName != null && regDriverName.Equals(driverName))
                                        {
                                            m_logger.LogInfo(string.Format("Found matching driver name in registry: {0}", driverName), LogMessageType.Info);

                                            // Get the port name and extract the device connection type
                                            DeviceConnectionType connectionType = DeviceConnectionType.Network; // default
                                            List<string> mvPortName = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_PORT_NAME_STR);
                                            if (mvPortName != null)
                                            {
                                                m_logger.LogInfo(string.Format("Found port name in registry: {0}", mvPortName[0]), LogMessageType.Info);
                                                if (mvPortName[0].StartsWith(PORT_PREFIX_USB) ||
                                                    mvPortName[0].StartsWith(PORT_PREFIX_DOT4))
                                                {
                                                    // Device is in discrete driver USB
                                                    connectionType = DeviceConnectionType.USB;
                                                }
                                                else if (mvPortName[0].StartsWith(PORT_PREFIX_WSD))
                                                {
                                                    // Device is in discrete driver WSD
                                                    connectionType = DeviceConnectionType.WSD;
                                                }

                                                if (connectionType == DeviceConnectionType.Network)
                                                {
                                                    // Get the installed device info from the port monitor to create an IHPDevice object.
                                                    newDevice = GetPortMonitorInstalledDevice(deviceGroup, connectionType, devInstance, regDriverName, mvPortName[0]);
                                                    if (newDevice != null)
                                                    {
                                                        m_logger.LogInfo("Network device object created", LogMessageType.Info);
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        m_logger.LogInfo("Network device object null - NOT created", LogMessageType.Info);
                                                        continue;
                                                    }
                                                }
                                                else if (connectionType == DeviceConnectionType.WSD)
                                                {
                                                    m_logger.LogInfo("WSD device found", LogMessageType.Info);
                                                    // Get the installed WSD device info to create an IHPDevice object.
                                                    newDevice = GetWsdInstalledDevice(deviceGroup, connectionType, devInstance, regDriverName, mvPortName[0]);
                                                    if (newDevice != null)
                                                    {
                                                        m_logger.LogInfo("WSD device object created", LogMessageType.Info);
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        m_logger.LogInfo("WSD device object null - NOT created", LogMessageType.Info);
                                                        continue;
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise, connection type must be USB
                                                    // Create an IHPDevice object from USB information since the device info is not stored in the registry when it is installed.
                                                    newDevice = GetNewDevice(deviceGroup.type, connectionType, devInstance.FriendlyName, regDriverName, mvPortName[0], null, null, devInstance.IsSimulated, deviceGroup.DeviceObject);
                                                    m_logger.LogInfo("USB device object created", LogMessageType.Info);
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                m_logger.LogInfo(string.Format("No regPortName for regDriverName: {0}", regDriverName), LogMessageType.Info);
                                            }
                                        }
                                        else
                                        {
                                            m_logger.LogInfo(string.Format("No regDriverName for regDsSpoolerPath: {0}", regDsSpoolerPath), LogMessageType.Info);
                                        }

                                        if (newDevice != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    m_logger.LogInfo("deviceGroup.DriverNames is null", LogMessageType.Info);
                                }
                            }
                        }
                    });

                return newDevice;
            }

            return null;
        }

        /// <summary>
        /// Creates an IHPDevice of the given device type for the installed device with the given print queue friendly name.
        /// </summary>
        /// <param name="friendlyNameSearch">Print queue friendly name of the installed device</param>
        /// <param name="deviceType">Type of the device to create</param>
        /// <returns>IHPDevice object, or null if the device was not found</returns>
        public IHPDevice GetDevice(string friendlyNameSearch, DeviceType deviceType)
        {
            IHPDevice newDevice = null;

            DeviceObject deviceClass = null;

            // Create a filter that can be used to extract a specific printer.
            SupportedDeviceList deviceListFilter = RetrieveDeviceListResource;
            foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
            {
                if (deviceGroup.type == deviceType)
                {
                    deviceClass = deviceGroup.DeviceObject;
                    break;
                }
            }

            List<IDeviceList.DeviceInstance> devInstanceList = m_deviceList.GetDeviceInstanceList();
            devInstanceList.ForEach((devInstance) =>
            {
                // We're looking for a specific printer, so break out if we find it.
                if (devInstance.FriendlyName.Equals(friendlyNameSearch))
                {
                    m_logger.LogInfo(string.Format("Looking for matching supported discrete driver instances for: {0}", devInstance.FriendlyName), LogMessageType.Info);

                    //
                    // Obtain the Driver Name from the registry for this device, which needs to match the driver name found
                    // in the supported device list for this device to be supported.
                    //
                    // HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers\HP LaserJet 8500DN\DsSpooler
                    string regDsSpoolerPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\DsSpooler", devInstance.FriendlyName);
                    string regDriverName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_DRIVER_NAME_STR);

                    // Get the port name and extract the device connection type
                    DeviceConnectionType connectionType = DeviceConnectionType.Network; // default
                    List<string> mvPortName = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_PORT_NAME_STR);
                    if (mvPortName != null)
                    {
                        m_logger.LogInfo(string.Format("LocalPrinters.FindPrinters() found port name in registry: {0}", mvPortName[0]), LogMessageType.Info);
                        if (mvPortName[0].StartsWith(PORT_PREFIX_USB) ||
                            mvPortName[0].StartsWith(PORT_PREFIX_DOT4))
                        {
                            // Device is in discrete driver USB
                            connectionType = DeviceConnectionType.USB;
                        }
                        else if (mvPortName[0].StartsWith(PORT_PREFIX_WSD))
                        {
                            // Device is in discrete driver WSD
                            connectionType = DeviceConnectionType.WSD;
                        }

                        if (connectionType == DeviceConnectionType.Network)
                        {
                            // Get the installed device info from the port monitor to create an IHPDevice object.
                            newDevice = GetPortMonitorInstalledDevice(deviceType, deviceClass, connectionType, devInstance, regDriverName, mvPortName[0]);
                            if (newDevice != null)
                            {
                                m_logger.LogInfo("Network device object created", LogMessageType.Info);
                                return;
                            }
                            else
                            {
                                m_logger.LogInfo("Network device object null - NOT created", LogMessageType.Info);
                                return;
                            }
                        }
                        else if (connectionType == DeviceConnectionType.WSD)
                        {
                            m_logger.LogInfo("WSD device found", LogMessageType.Info);
                            // Get the installed WSD device info to create an IHPDevice object.
                            newDevice = GetWsdInstalledDevice(deviceType, deviceClass, connectionType, devInstance, regDriverName, mvPortName[0]);
                            if (newDevice != null)
                            {
                                m_logger.LogInfo("WSD device object created", LogMessageType.Info);
                                return;
                            }
                            else
                            {
                                m_logger.LogInfo("WSD device object null - NOT created", LogMessageType.Info);
                                return;
                            }
                        }
                        else
                        {
                            // Otherwise, connection type must be USB
                            // Create an IHPDevice object from USB information since the device info is not stored in the registry when it is installed.
                            newDevice = GetNewDevice(deviceType, connectionType, devInstance.FriendlyName, regDriverName, mvPortName[0], null, null, devInstance.IsSimulated, deviceClass);
                            if (newDevice != null)
                            {
                                m_logger.LogInfo("USB device object created", LogMessageType.Info);
                                return;
                            }
                            else
                            {
                                m_logger.LogInfo("USB device object null - NOT created", LogMessageType.Info);
                                return;
                            }
                        }
                    }
                }
            });

            return newDevice;
        }

        /// <summary>
        /// Find all USB, network (installed TCP/IP/ WS-Discovery) and UPD supported devices.  Returns an empty list
        /// if no supported devices are found.
        /// </summary>
        /// <returns></returns>
        public List<IHPDevice> FindDevices(SupportedDeviceList deviceListFilter)
        {
            m_logger.LogInfo("enter", LogMessageType.Debug);

            List<IHPDevice> deviceInfoList = new List<IHPDevice>();

            if (deviceListFilter == null)
            {
                // default to search for the entire supported device list
                deviceListFilter = RetrieveDeviceListResource;
            }

            if (deviceListFilter != null)
            {
                //
                //
                // Obtain device info using supported device list.
                //
                // Query for the supported driver name in order to determine if this device is being managed 
                // by one of the supported drivers.
                //
                // Obtain the Driver Name from the registry for this device, which needs to match the driver name found
                // in the supported device list for this device to be supported.
                //
                // Get device info from the printer info found under the port monitor port.
                // For WSD we will use a subclass of DiscoveredDevice info because the port name is extracted from the registry.
                //
                List<IDeviceList.DeviceInstance> devInstanceList = m_deviceList.GetDeviceInstanceList();
                devInstanceList.ForEach((devInstance) =>
                {
                    m_logger.LogInfo(string.Format("Looking for matching supported discrete driver instances for: {0}", devInstance.FriendlyName), LogMessageType.Info);

                    // Next query for the a specific supported driver + port name combo to obtain the device connection type
                    // and port name.
                    foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
                    {
                        m_logger.LogInfo(string.Format("Device Group Type: {0}",deviceGroup.type.ToString()), LogMessageType.Info);
                            
                        if (deviceGroup.DriverNames != null)
                        {
                            foreach (string driverName in deviceGroup.DriverNames)
                            {
                                m_logger.LogInfo(string.Format("Looking for driverName: {0}", driverName), LogMessageType.Info);
                                //
                                // Obtain the Driver Name from the registry for this device, which needs to match the driver name found
                                // in the supported device list for this device to be supported.
                                //
                                // HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers\HP LaserJet 8500DN\DsSpooler
                                string regDsSpoolerPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\DsSpooler", devInstance.FriendlyName);
                                string regDriverName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_DRIVER_NAME_STR);
                                if (regDriverName != null && regDriverName.Equals(driverName))
                                {
                                    m_logger.LogInfo(string.Format("Found matching driver name in registry: {0}", driverName), LogMessageType.Info);

                                    // Get the port name and extract the device connection type
                                    DeviceConnectionType connectionType = DeviceConnectionType.Network; // default
                                    List<string> mvPortName = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regDsSpoolerPath, REG_PORT_NAME_STR);
                                    if (mvPortName != null)
                                    {
                                        m_logger.LogInfo(string.Format("Found port name in registry: {0}", mvPortName[0]), LogMessageType.Info);
                                        if (mvPortName[0].StartsWith(PORT_PREFIX_USB) ||
                                            mvPortName[0].StartsWith(PORT_PREFIX_DOT4))
                                        {
                                            // Device is in discrete driver USB
                                            connectionType = DeviceConnectionType.USB;
                                        }
                                        else if (mvPortName[0].StartsWith(PORT_PREFIX_WSD))
                                        {
                                            // Device is in discrete driver WSD
                                            connectionType = DeviceConnectionType.WSD;
                                        }

                                        if (connectionType == DeviceConnectionType.Network)
                                        {
                                            // Get the installed device info from the port monitor to create an IHPDevice object.
                                            IHPDevice newDevice = GetPortMonitorInstalledDevice(deviceGroup, connectionType, devInstance, regDriverName, mvPortName[0]);
                                            if (newDevice != null )
                                            {
                                                deviceInfoList.Add(newDevice);
                                                m_logger.LogInfo("Network device object created and added", LogMessageType.Info);
                                            }
                                            else
                                            {
                                                m_logger.LogInfo("Network device object null - NOT created", LogMessageType.Info);
                                            }
                                        }
                                        else if (connectionType == DeviceConnectionType.WSD)
                                        {
                                            m_logger.LogInfo("WSD device found", LogMessageType.Info);
                                            // Get the installed WSD device info to create an IHPDevice object.
                                            IHPDevice newDevice = GetWsdInstalledDevice(deviceGroup, connectionType, devInstance, regDriverName, mvPortName[0]);
                                            if (newDevice != null)
                                            {
                                                deviceInfoList.Add(newDevice);
                                                m_logger.LogInfo("WSD device object created and added", LogMessageType.Info);
                                            }
                                            else
                                            {
                                                m_logger.LogInfo("WSD device object null - NOT created", LogMessageType.Info);
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise, connection type must be USB
                                            // Create an IHPDevice object from USB information since the device info is not stored in the registry when it is installed.
                                            IHPDevice newDevice = GetNewDevice(deviceGroup.type, connectionType, devInstance.FriendlyName, regDriverName, mvPortName[0], null, null, devInstance.IsSimulated, deviceGroup.DeviceObject);
                                            if (newDevice != null)
                                            {
                                                deviceInfoList.Add(newDevice);
                                                m_logger.LogInfo("USB device object created and added", LogMessageType.Info);
                                            }
                                            else
                                            {
                                                m_logger.LogInfo("USB device object null - NOT created", LogMessageType.Info);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        m_logger.LogInfo(string.Format("No regPortName for regDriverName: {0}", regDriverName), LogMessageType.Info);
                                    }
                                }
                                else
                                {
                                    m_logger.LogInfo(string.Format("No regDriverName for regDsSpoolerPath: {0}", regDsSpoolerPath), LogMessageType.Info);
                                }
                            }
                        }
                    }
                });

                //
                //
                // Obtain device info for all UPD
                //
                bool isSimulated = false;

                if (IsUpdInstalled(ref isSimulated))
                {
                    m_logger.LogInfo("UPD driver(s) installed", LogMessageType.Info);

                    foreach (DeviceGroup deviceGroup in deviceListFilter.DeviceGroup)
                    {
                        if (deviceGroup.ModelNames != null)
                        {
                            // Enumerate all UPD installed device instances using the target history strings
                            // found in the registry and checking each UPD instance to see if its model name
                            // is included in the list of UPD supported models.
                            const string REG_UPD_BASE_PATH = @"Software\MellaDor\HP Print Settings\Default Location\Target History";
                            for (uint i = 0; i < m_numUpdTargets; i++)
                            {
                                const string REG_UPD_TARGET_STR = "Target";
                                string regTargetN = REG_UPD_TARGET_STR + i;

                                string deviceXml = m_registry.ReadStringValue(RegistryHive.CurrentUser, REG_UPD_BASE_PATH, regTargetN);

                                m_logger.LogInfo(string.Format("Looking for supported UPD instance under: {0}", regTargetN), LogMessageType.Info);
                                IHPDevice newDevice = GetUpdInstallDevice(deviceGroup, deviceXml, isSimulated);
                                if (newDevice != null)
                                {
                                    deviceInfoList.Add(newDevice);
                                    m_logger.LogInfo("UPD device object created and added", LogMessageType.Info);
                                }
                                else
                                {
                                    m_logger.LogInfo("UPD device object null - NOT created", LogMessageType.Info);
                                }
                            }
                        }
                    }
                }
            }

            m_logger.LogInfo("exit", LogMessageType.Debug);

            return deviceInfoList;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Try to connect to device with the IP address that was passed
        /// </summary>
        /// <param name="hostNameOrIpAddress">address in IPv4 or IPv6 format</param>
        /// <returns>IHPDevice object</returns>
        private IHPDevice TryWsStarConnectionToDevice(string hostNameOrIpAddress, HttpWebCommunication httpCommunication, DeviceObject wsstarDeviceObj, out HttpResponse httpResponse)
        {
            IHPDevice newDevice = null;

            try
            {
                const string WSSTAR_STATUS_URL_HEADER = @"https://";
                const string WSSTAR_STATUS_URL_FOOTER = @"/jd_diag.htm";
                string wsStarStatusUrl = null;
                // need to check for ipv6
                if (IsAddressIpv6(hostNameOrIpAddress))
                {
                    wsStarStatusUrl = string.Format("{0}[{1}]{2}", WSSTAR_STATUS_URL_HEADER, hostNameOrIpAddress, WSSTAR_STATUS_URL_FOOTER);
                }
                else
                {
                    wsStarStatusUrl = string.Format("{0}{1}{2}", WSSTAR_STATUS_URL_HEADER, hostNameOrIpAddress, WSSTAR_STATUS_URL_FOOTER);
                }
                using (WebClient client = new WebClient())
                {
                    client.DownloadString(wsStarStatusUrl);
                }

                Assembly assembly = Assembly.Load(wsstarDeviceObj.assembly);
                Type type = assembly.GetType(wsstarDeviceObj.@class);
                newDevice = (IHPDevice)Activator.CreateInstance(type, new object[] { m_logger });
                m_logger.LogInfo("WS* device object created", LogMessageType.Info);
                httpCommunication.AddressList = new List<string>();
                httpCommunication.AddressList.Add(hostNameOrIpAddress);
                newDevice.HttpCommunication = httpCommunication;
                newDevice.StoreMacAddress();
                // create an OK response
                httpResponse = new HttpResponse("200");
            }
            catch (Exception ex)
            {
                string errorMsg = String.Format("WS* device object could not be created from IP address. trying LEDM: {0}", ex.Message);
                m_logger.LogError(errorMsg, LogMessageType.Info);
                newDevice = null;
                // set response to NO RESPONSE
                httpResponse = new HttpResponse("904");
            }

            return newDevice;
        }

        /// <summary>
        /// Accept all certificates, we dont care about who signed them because this
        /// is only communication to the printer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private static bool AcceptAllCertificatePolicy(
            Object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Check to see if the address is in IPv6 format
        /// </summary>
        /// <param name="addr">address in string format</param>
        /// <returns>bool representing address format</returns>
        private bool IsAddressIpv6(string addr)
        {
            if (addr.Contains(":"))
            {
                return true;
            }

            return false;
        }

        private SupportedDeviceList RetrieveDeviceListResource
        {
            get
            {
                SupportedDeviceList supportedDevices = new SupportedDeviceList();
                System.IO.Stream supportedListStream = null;
                if (System.IO.File.Exists("SupportedDeviceList.xml"))
                {
                    supportedListStream = System.IO.File.OpenRead("SupportedDeviceList.xml");
                }
                else
                {
                    supportedListStream = Assembly
                                        .GetAssembly(typeof(SupportedDeviceList))
                                        .GetManifestResourceStream("HPDevice.DeviceSearch.SupportedDeviceList.xml");
                }

                if (supportedDevices != null)
                {
                    try
                    {
                        // Instantiate an XmlSerializer of the required type.
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SupportedDeviceList));
                        // Deserialize the saved file into the filter object
                        XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        using (XmlReader reader = XmlReader.Create(supportedListStream, readerSettings))
                        {
                            supportedDevices = (SupportedDeviceList)serializer.Deserialize(reader);
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogError(string.Format("Deserialization of supported printer list failed: {0}", ex.Message), LogMessageType.Info);
                        throw;
                    }
                    finally
                    {
                        supportedListStream.Close();
                    }
                }
                return supportedDevices;
            }
        }

        private IHPDevice GetPortMonitorInstalledDevice(DeviceGroup deviceGroup, DeviceConnectionType connectionType, IDeviceList.DeviceInstance devInstance, string driverName, string portName)
        {
            return GetPortMonitorInstalledDevice(deviceGroup.type, deviceGroup.DeviceObject, connectionType, devInstance, driverName, portName);
        }

        private IHPDevice GetPortMonitorInstalledDevice(DeviceType deviceType, DeviceObject deviceObject, DeviceConnectionType connectionType, IDeviceList.DeviceInstance devInstance, string driverName, string portName)
        {
            IHPDevice newDevice = null;
            //
            // Obtain device info from the registry for this installed standard TCP/IP port
            //
            // Look for the device info in the registry (different drivers advertise it under different registry locations) and make a hostname, hwaddress list
            // use the next one that is found.
            //

            string regHwAddress = null;                   // Network interface HW address (MAC)
            string regHostName = null;                    // Hostname of the network device
            string regIpv4Address = null;                 // IPV4 Address of the installed device
            List<string> regIpv6Addresses = null;   // IPV6 Addresses for all interfaces on the device

            // First try the printer's port base path
            string printerPortPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\{0}", portName);
            if (!TryDeviceInfoFromPortMonitorRegPath(printerPortPath, ref regHwAddress, ref regHostName, ref regIpv4Address, ref regIpv6Addresses))
            {
                // If no device info found above try HP Standard TCP/IP Port base path
                string hpPrintPortPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\HP Standard TCP/IP Port\Ports\{0}", portName);
                if (!TryDeviceInfoFromPortMonitorRegPath(hpPrintPortPath, ref regHwAddress, ref regHostName, ref regIpv4Address, ref regIpv6Addresses))
                {
                    // If no device info found above try AdvancedTCP/IP Port Monior base path, this just happened to be present on Vista
                    string vistaPrintPortPath = string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Advanced TCP/IP Port Monitor\Ports\{0}", portName);
                    if (!TryDeviceInfoFromPortMonitorRegPath(vistaPrintPortPath, ref regHwAddress, ref regHostName, ref regIpv4Address, ref regIpv6Addresses))
                    {
                        m_logger.LogInfo("Printer info NOT found", LogMessageType.Info);
                    }
                }
            }

            List<string> addrList = new List<string>();
            if (!string.IsNullOrEmpty(regIpv4Address))
            {
                addrList.Add(regIpv4Address);
            }
            // Add the IPv6 addresses from the registry, the first one in the list is typically the preferred address.
            if (regIpv6Addresses != null)
            {
                addrList.AddRange(regIpv6Addresses);
            }
            if (!string.IsNullOrEmpty(regHostName))
            {
                addrList.Add(regHostName);
            }

            newDevice = GetNewDevice(deviceType, connectionType, devInstance.FriendlyName, driverName, portName, addrList, regHwAddress, devInstance.IsSimulated, deviceObject);
            // Store the mac address for devices that dont advertise it in discovery
            if (string.IsNullOrEmpty(regHwAddress))
            {
                newDevice.StoreMacAddress();
            }
            return newDevice;
        }

        private IHPDevice GetWsdInstalledDevice(DeviceGroup deviceGroup, DeviceConnectionType connectionType, IDeviceList.DeviceInstance devInstance, string driverName, string portName)
        {
            return GetWsdInstalledDevice(deviceGroup.type, deviceGroup.DeviceObject, connectionType, devInstance, driverName, portName);
        }

        private IHPDevice GetWsdInstalledDevice(DeviceType deviceType, DeviceObject deviceObject, DeviceConnectionType connectionType, IDeviceList.DeviceInstance devInstance, string driverName, string portName)
        {
            IHPDevice newDevice = null;
            //
            // Obtain device info from the registry for this installed WSD port
            //
            // For WSD, the friendly name contains the hostname we need for this printer, so compare it with the
            // hostname returned from discovery.  If there is a match, save the location information so that it can be
            // returned.
            //
            // HKLM\SYSTEM\CurrentControlSet\Enum\IPBusEnumRoot
            string wsdSubKey = @"SYSTEM\CurrentControlSet\Enum\IPBusEnumRoot\UMB";
            // Get all the subkeys for the key indicated to determine the enumerated devices.
            List<string> subkeys = m_registry.GetSubKeyNames(RegistryHive.LocalMachine, wsdSubKey);
            subkeys.ForEach((subKeyName) =>
            {
                string wsdSubKeyInstance = System.IO.Path.Combine(wsdSubKey, subKeyName);
                string wsdFriendlyName = m_registry.ReadStringValue(RegistryHive.LocalMachine, wsdSubKeyInstance, REG_FRIENDLY_NAME_STR);
                if (!string.IsNullOrEmpty(wsdFriendlyName) && devInstance.FriendlyName.Equals(wsdFriendlyName))
                {
                    string wsdLocationInformation = m_registry.ReadStringValue(RegistryHive.LocalMachine, wsdSubKeyInstance, REG_WSD_LOCATION_INFO_STR);
                    if (!string.IsNullOrEmpty(wsdLocationInformation))
                    {
                        // Create a URI from the WSD location information and parse out
                        // necessary output.
                        try
                        {
                            Uri wsdLocationInfoUri = new Uri(wsdLocationInformation);

                            List<string> addrList = new List<string>();
                            addrList.Add(wsdLocationInfoUri.DnsSafeHost);
                            // WSD mac address not populated in reg, need to set manually.
                            newDevice = GetNewDevice(deviceType, connectionType, devInstance.FriendlyName, driverName, portName, addrList, null, devInstance.IsSimulated, deviceObject);
                            m_logger.LogInfo("WSD device object created and added", LogMessageType.Info);
                            // store the MAC address by discovering again
                            newDevice.StoreMacAddress();
                        }
                        catch (Exception ex)
                        {
                            m_logger.LogError(string.Format("Exception parsing WSD URI: {0}", ex.Message), LogMessageType.Info);
                        }
                    }
                    else
                    {
                        m_logger.LogInfo(string.Format("No wsdLocationInformation for wsdSubKeyInstance: {0}", wsdSubKeyInstance), LogMessageType.Info);
                        return;
                    }
                }
                else
                {
                    m_logger.LogInfo(string.Format("No wsdFriendlyName for wsdSubKeyInstance: {0}", wsdSubKeyInstance), LogMessageType.Info);
                    return;
                }
            });
            return newDevice;
        }

        private bool TryDeviceInfoFromPortMonitorRegPath(string regPath, ref string regHwAddress, ref string regHostName, ref string regIpv4Address, ref List<string> regIpv6Addresses)
        {
            bool bPortFound = false;
            regHostName = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPath, REG_HOST_NAME_STR);
            if (regHostName != null)
            {
                m_logger.LogInfo(string.Format("Found printer info under: {0}", regPath), LogMessageType.Info);
                regIpv4Address = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPath, REG_PORT_IPV4_ADDR_STR);
                regIpv6Addresses = m_registry.ReadMultiStringValue(RegistryHive.LocalMachine, regPath, REG_PORT_IPV6_ADDR_EX_STR);
                regHwAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPath, REG_PORT_HW_ADDR_STR);
                // GUID is returned instead of HW address sometimes by advanced port monitor, so only
                // use it if the regular HW address is null
                if (string.IsNullOrEmpty(regHwAddress))
                {
                    regHwAddress = m_registry.ReadStringValue(RegistryHive.LocalMachine, regPath, REG_PORT_GUID_STR);
                }

                m_logger.LogInfo(string.Format("Printer info: {0}, {1}", regIpv4Address, regHwAddress), LogMessageType.Info);

                bPortFound = true;
            }

            return bPortFound;
        }

        private bool IsUpdInstalled(ref bool isSimulated)
        {
            bool bUpdInstalled = false;
            const string REG_UPD_BASE_PATH = @"Software\MellaDor\HP Print Settings\Default Location\Target History";

            if (m_registry.DoesRegistryKeyExist(RegistryHive.CurrentUser, REG_UPD_BASE_PATH, REG_UPD_HISTORY_STR))
            {
                m_numUpdTargets = m_registry.ReadDwordValue(RegistryHive.CurrentUser, REG_UPD_BASE_PATH, REG_UPD_HISTORY_STR);
                if (m_numUpdTargets > 0)
                {
                    bUpdInstalled = true;
                }
            }

            if (m_registry.DoesRegistryKeyExist(RegistryHive.CurrentUser, REG_UPD_BASE_PATH, REG_UPD_SIM_STR))
            {
                isSimulated = true;
            }

            return bUpdInstalled;
        }

        private bool IsUpdModelSupported(string[] modelNames, string model)
        {
            foreach (string modelName in modelNames)
            {
                if (modelName.Equals(model))
                {
                    return true;
                }
            }

            return false;
        }

        private IHPDevice GetUpdInstallDevice(DeviceGroup deviceGroup, string deviceXml, bool isSimulated)
        {
            IHPDevice newDevice = null;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(deviceXml);

            XmlNode modelNameNode = xmldoc.SelectSingleNode(REG_XML_MODEL_NAME_NODE);
            if (IsUpdModelSupported(deviceGroup.ModelNames, modelNameNode.InnerText))
            {
                m_logger.LogInfo(string.Format("UPD supported instance model: {0}", modelNameNode.InnerText), LogMessageType.Info);

                // Extract the address from the XML for the device that was found in the registry above.
                XmlNode ipAddrNode = xmldoc.SelectSingleNode(REG_XML_IP_ADDR_NODE);
                m_logger.LogInfo(string.Format("UPD supported instance IP address: {0}", ipAddrNode.InnerText), LogMessageType.Info);

                DeviceConnectionType connectionType = DeviceConnectionType.Network;

                List<string> addrList = new List<string>();
                addrList.Add(ipAddrNode.InnerText);

                newDevice = GetNewDevice(deviceGroup.type, connectionType, modelNameNode.InnerText, null, null, addrList, null, isSimulated, deviceGroup.DeviceObject);
                // store the MAC address by discovering again
                newDevice.StoreMacAddress();
            }

            return newDevice;
        }

        private IHPDevice GetNewDevice(DeviceType deviceType, DeviceConnectionType connectionType, string friendlyName, string driverName, string portName, List<string> addrs, string macAddress, bool isSimulated, DeviceObject devObjectInfo)
        {
            IHPDevice newDevice = null;

            IHttpCommunication httpCommunication = null;

            switch (deviceType)
            {
                case DeviceType.plsxml:
                case DeviceType.ledm:
                case DeviceType.wsstar:
                    if (isSimulated)
                    {
                        //
                        // This device is simulated, so use the simulator as the communication object, with this simulator, the communication uses: 
                        // Addr == Printer lookup name from Sim Printer config, ConnectionType USB != Network
                        //
                        httpCommunication = new HttpCommunicationSimulator()
                        {
                            AddressList = addrs,
                            ConnectionType = connectionType,
                            PortName = portName,
                            MacAddress = macAddress,
                            PrintQueueDriverName = driverName,
                            PrintQueueFriendlyName = friendlyName
                        };
                    }
                    else
                    {
                        switch (connectionType)
                        {
                            case DeviceConnectionType.Network:   // Network
                            case DeviceConnectionType.WSD:       // WSD
                            {
                                IRBacabod rbacabod = new RBacabodMarshaller();
                                IDeviceDiscovery discovery = new DeviceDiscovery(rbacabod, m_logger);
                                IHttpProxy httpProxy = new HttpProxy(m_logger);
                                TlsStream tlsStream = new TlsStream(m_logger);
                                TcpStream tcpStream = new TcpStream(m_logger, 8080);
                                httpCommunication =
                                    new HttpWebCommunication(m_logger, discovery, tlsStream, tcpStream, httpProxy)
                                    {
                                        AddressList = addrs,
                                        ConnectionType = connectionType,
                                        PortName = portName,
                                        MacAddress = macAddress,
                                        PrintQueueDriverName = driverName,
                                        PrintQueueFriendlyName = friendlyName
                                    };
                                break;
                            }
                            case DeviceConnectionType.USB:       // USB
                            {
                                IHttpProxy httpProxy = new HttpProxy(m_logger);

                                // Create Windows API and Wrapper managed code for Composite streams
                                ICompStreamsInterface compInt = GetCompStreamsInterface();
                                CompositeStream compStream = new CompositeStream(m_logger, compInt);

                                httpCommunication = new HttpCompUSBCommunication(m_logger, compStream, httpProxy)
                                {
                                    ConnectionType = connectionType,
                                    PortName = portName,
                                    PrintQueueDriverName = driverName,
                                    PrintQueueFriendlyName = friendlyName
                                };
                                break;
                            }
                        }
                    }

                    if (devObjectInfo != null)
                    {
                        // Obtain the assembly based on the AssemblyQualifiedName and create an instance of
                        // the device class, casting it to an IHPDevice object.
                        Assembly assembly = Assembly.Load(devObjectInfo.assembly);
                        Type type = assembly.GetType(devObjectInfo.@class);
                        newDevice = (IHPDevice)Activator.CreateInstance(type, new object[] { m_logger });
                        newDevice.HttpCommunication = httpCommunication;
                    }
                    break;
            }

            return newDevice;
        }

        private ICompStreamsInterface GetCompStreamsInterface()
        {
            ICompStreamsInterface iface = null;
            if (UIOUSBCompStreamInterface.isPresent())
            {
                m_logger.LogInfo("CompositeStreams(): using UIO", LogMessageType.Info);
                iface = new UIOUSBCompStreamInterface(m_logger);
            }
            else
            {
                m_logger.LogInfo("CompositeStreams(): using Composite I/O", LogMessageType.Info);
                iface = new USBCompStreamsInterface(m_logger);
            }
            return iface;
        }
        #endregion Private Methods
    }
}

/*
 * Builds a simulated device list from an XML file in the working directory and writes registry
 * values for each device it describes. The constructor deserializes the file, then walks every
 * device, recording a DeviceInstance and applying its registry entries with ##portName## and
 * ##friendlyName## tokens replaced. GetDeviceInstanceList returns the list filled during
 * construction. If the file is absent or fails to deserialize, nothing is written and the list
 * stays empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using Com.HP.App.HPTools.Registry;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device.DeviceSearch
{
    /// <summary>
    /// This DeviceList Class uses an XML file to create entries in the registry.
    /// </summary>
    public class DeviceListSimulator : IDeviceList
    {
        /// <summary>
        /// Relative path, so the file is looked up in the process's current working directory.
        /// </summary>
        private static readonly String DeviceSimulatorXmlFile = "DeviceSimulator.xml";

        private ILogger m_logger;
        private IRegistry m_registry;
        private DeviceSimulator m_deviceSimulator;
        /// <summary>
        /// Filled once by PopulateRegistry during construction and handed out by reference from
        /// GetDeviceInstanceList.
        /// </summary>
        private List<DeviceInstance> m_friendlyNames;

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="logger">Logging object</param>
        /// <param name="registry">the registry</param>
        public DeviceListSimulator(ILogger logger, IRegistry registry)
            : base()
        {
            m_logger = logger;
            m_registry = registry;
            m_friendlyNames = new List<DeviceInstance>();

            // With no file, m_deviceSimulator stays null and the registry is never touched.
            if (File.Exists(DeviceSimulatorXmlFile))
            {
                // Read in our XML
                using (Stream deviceSimulatorStream = File.OpenRead(DeviceSimulatorXmlFile))
                {
                    // Can be null when deserialization throws, which PopulateRegistry checks for.
                    m_deviceSimulator = RetrieveDeviceSimulator(deviceSimulatorStream);
                }

                // Populate the registry from the device simulator 
                PopulateRegistry();
            }
        }

        /// <summary>
        /// Returns list of simulated device instances
        /// </summary>
        /// <returns>List of simulated device instances</returns>
        override public List<DeviceInstance> GetDeviceInstanceList()
        {
            // Returns the live list, not a copy, so callers see and can change the same instance.
            return m_friendlyNames;
        }

        #region Unserialize XML
        /// <summary>
        /// RetrieveDeviceSimulator reads XML and unserializes it.
        /// </summary>
        /// <param name="deviceSimulatorStream">Stream of XML file.</param>
        /// <returns>DeviceSimulator containing printer details.</returns>
        private DeviceSimulator RetrieveDeviceSimulator(Stream deviceSimulatorStream)
        {
            m_logger.LogInfo("enter", LogMessageType.Debug);

            // Stays null if the serializer throws, signalling failure to the caller.
            DeviceSimulator deviceSimulator = null;

            try
            {
                XmlSerializer thisSerializer = new
                    XmlSerializer(typeof(DeviceSimulator));

                deviceSimulator = (DeviceSimulator)thisSerializer.
                    Deserialize(deviceSimulatorStream);
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so a malformed file yields an empty device
                // list rather than an exception.
                m_logger.LogError("Exception serializing printer simulator XML" +
                    e.Message, LogMessageType.Info);
            }

            m_logger.LogInfo("exit", LogMessageType.Debug);
            return deviceSimulator;
        }
        #endregion Unserialize XML

        #region Populate Registry
        private void PopulateRegistry()
        {
            // Guards against a missing or unparsable XML file.
            if (m_deviceSimulator != null)
            {
                // Write values to the registry for friendlyName and Portname
                foreach (Device device in m_deviceSimulator.Device)
                {
                    String friendlyName = device.friendlyName;
                    String portName = device.portName;
                    // Added before any registry write, so a device appears in the list even if all
                    // its keys fail.
                    m_friendlyNames.Add(new DeviceInstance(friendlyName, device.isSimulated));

                    foreach (RegKey key in device.SetRegistryInfo)
                    {
                        try
                        {
                            // Only the path and values get token substitution; key.Key is used as
                            // written. Example: "Ports\##portName##" with portName "USB001"
                            // becomes "Ports\USB001".
                            String path = key.Path.Replace("##portName##", portName);
                            path = path.Replace("##friendlyName##", friendlyName);

                            // Types other than multiString, dWord and sz match no branch and are
                            // silently skipped.
                            if (key.type == RegistryType.multiString)
                            {
                                List<String> stringList = new List<string>();
                                foreach (string strVal in key.Value)
                                {
                                    String tempString = strVal.Replace("##portName##", portName);
                                    tempString = tempString.Replace("##friendlyName##", friendlyName);
                                    stringList.Add(tempString);
                                }
                                m_registry.SetMultiStringValue(key.Hive, path, key.Key, stringList);
                            }

                            else if (key.type == RegistryType.dWord)
                            {
                                uint uintVal;
                                // A value that fails to parse leaves uintVal at 0, so 0 is written
                                // instead of an error.
                                UInt32.TryParse(key.Value[0], out uintVal);
                                m_registry.SetDwordValue(key.Hive, path, key.Key, uintVal);
                            }

                            else if (key.type == RegistryType.sz)
                            {
                                String tempString = key.Value[0].Replace("##portName##", portName);
                                tempString = tempString.Replace("##friendlyName##", friendlyName);
                                m_registry.SetStringValue(key.Hive, path, key.Key, tempString);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-key failure is logged and the loop moves on to the next key and
                            // device.
                            m_logger.LogError(String.Format(
                                "Exception setting registry value for key: {0}, {1}",
                                key.Key,
                                ex.Message), LogMessageType.Info);
                        }
                    }
                }
            }
        }
        #endregion Populate Registry
    }
}

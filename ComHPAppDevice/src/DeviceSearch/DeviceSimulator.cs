/*
 * XmlSerializer classes for the simulator file: the root holds repeated Device elements, each with
 * friendlyName, portName and isSimulated attributes and a SetRegistryInfo element that wraps its
 * RegKey entries.
 */
namespace Com.HP.App.Device.DeviceSearch
{
    using Com.HP.App.HPTools.Registry;

    /// <summary>
    /// DeviceSimulator.xml: the print queues that DeviceListSimulator installs, each with the
    /// registry values to write; ##friendlyName## and ##portName## in a path or value are replaced.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class DeviceSimulator
    {
        /// <summary>
        /// Device elements sit directly under the root, with no wrapping element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Device")]
        public Device[] Device { get; set; }
    }

    [System.SerializableAttribute()]
    public class Device
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("RegKey", IsNullable = false)]
        public RegKey[] SetRegistryInfo { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string friendlyName { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string portName { get; set; }

        /// <summary>
        /// An absent isSimulated attribute deserializes as false.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool isSimulated { get; set; }
    }

    [System.SerializableAttribute()]
    public class RegKey
    {
        public RegistryHive Hive { get; set; }

        public string Path { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Each repeated Value element adds one string to the array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Value")]
        public string[] Value { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RegistryType type { get; set; }
    }

    /// <summary>
    /// XmlSerializer matches members by name, so the type attribute in the file must read exactly
    /// sz, multiString or dWord.
    /// </summary>
    [System.SerializableAttribute()]
    public enum RegistryType
    {
        sz,
        multiString,
        dWord
    }
}

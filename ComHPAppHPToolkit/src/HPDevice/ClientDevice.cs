/*
 * Describes one enumerated printer, adding client-side identity data to the Device container it
 * extends. Both constructors pass shared arguments to the base, which stores entries in the
 * container and loads the constructor lists of a device definition. They then copy the same data
 * into fields kept here. Properties derive identifiers and addresses from those fields, while
 * ModelName and ToString fall back to container lookups that can trigger the base class's deferred
 * definition load. CleanUp calls CleanUp on each IDeviceObject stored in the container and then
 * empties it.
 */
using System;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Specialized;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPDevice
{
	public class ClientDevice : Device
	{
        #region FIELDS
        /// <summary>
        /// Supplied by the creator and only handed back through DeviceList; nothing in this class
        /// calls into it.
        /// </summary>
        protected IEnumerateClientDeviceList _devList;

		protected string  _devGuid;
		/// <summary>
		/// Live list shared with the caller, and with the base constructor in the argument-based
		/// overload; AddFriendlyName and RemoveFriendlyName change it in place, and FriendlyName
		/// reads index 0.
		/// </summary>
		protected ArrayList _friendlyNames;
		protected ArrayList _addrsFromEnum;
		protected string _portName;
        protected uint _portNum;
        protected ArrayList _ipv6Addresses;
		protected bool _isNetworked;
        protected string _macAddress;
        protected string _serialNum;
        protected string _modelName;        
        protected string _fwVersion;
		/// <summary>
		/// Cache for DeviceIdentifier, filled on its first read from the MAC address and not
		/// assigned anywhere else in this class.
		/// </summary>
		protected string _deviceId;
		/// <summary>
		/// Assigned only by the PrinterInfo constructor; the argument-based constructor leaves it
		/// null.
		/// </summary>
		protected string _driverName;
        protected bool _isConnected;
        protected bool _isLedm;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Runs after the base constructor has stored the guid, service and connection flag in the
        /// container and loaded the embedded definition's constructor lists, then copies the
        /// PrinterInfo fields into this class.
        /// </summary>
        public ClientDevice(IEnumerateClientDeviceList devList, PrinterInfo printerInfo, string xmlObjectManagerName, IHPLaserJetService hsc) : 
            base(printerInfo, xmlObjectManagerName, hsc)
        {
            _devList = devList;
            _devGuid = printerInfo.guid;
            _friendlyNames = printerInfo.friendlyNames;
            _addrsFromEnum = printerInfo.addrsFromEnum;
            _ipv6Addresses = printerInfo.ipv6Addresses;
            _macAddress = printerInfo.macAddress;
            _portName = printerInfo.portName;
            _portNum = printerInfo.portNum;
            _isNetworked = printerInfo.isNetworked;
            _serialNum = printerInfo.serialNumber;
            _modelName = printerInfo.modelName;            
            _fwVersion = printerInfo.version;
            _driverName = printerInfo.driverName;
            _isConnected = printerInfo.isConnected;
			_isLedm = printerInfo.ledmPrinter;            
        }

        /// <summary>
        /// The base builds the definition path, the substitution table and the model inheritance
        /// chain and loads the constructor lists before these fields are assigned; MAC, serial,
        /// firmware and IPv6 data are kept only here.
        /// </summary>
        public ClientDevice(IEnumerateClientDeviceList devList,
                            string devGuid, 
                            IHPLaserJetService hsc, 
                            DriverListModel devModel,
                            ArrayList friendlyNames,
                            string portName,
                            ArrayList addrsFromEnum,
                            uint portNum,
                            ArrayList ipv6Addresses,
                            string macAddress,
                            string serialNum, 
                            string modelName,
                            string devDocumentPath,
                            bool isNetworked,
                            bool isConnected,
                            bool isLedmDevice,
                            string fwVersion,
                            NameValueCollection parents,
							Hashtable additionalInfo) : 
            base(devGuid, hsc, devModel, friendlyNames, portName, addrsFromEnum, portNum, isConnected, isLedmDevice, devDocumentPath, parents, additionalInfo)
		{
            _devList = devList;
            _devGuid = devGuid;
            _friendlyNames = friendlyNames;
            _addrsFromEnum = addrsFromEnum;
            _ipv6Addresses = ipv6Addresses;
            _macAddress = macAddress;
            _portName = portName;
            _portNum = portNum;
            _isNetworked = isNetworked;
            _serialNum = serialNum;
            _modelName = modelName;
            _fwVersion = fwVersion;
            _isConnected = isConnected;
            _isLedm = isLedmDevice;
		}
        #endregion

        #region PUBLIC PROPERTIES***************
        public IEnumerateClientDeviceList DeviceList
        {
            get { return _devList;  }
        }

        public void AddFriendlyName(string friendlyName)
        {
            // A name already present is ignored, so order is unchanged and FriendlyName only
            // changes when the list was empty before the add.
            if (!_friendlyNames.Contains(friendlyName))
                _friendlyNames.Add(friendlyName);
        }

        public void RemoveFriendlyName(string friendlyName)
        {
            // Removing entry 0 promotes the next entry to FriendlyName, or makes FriendlyName null
            // once the list is empty.
            if (_friendlyNames.Contains(friendlyName))
                _friendlyNames.Remove(friendlyName);
        }

        public string MacAddress
        {
            get { return _macAddress; }
        }

		public string DeviceIdentifier
		{
			get { 
                // Networked devices with a MAC are identified by it; every other device falls back
                // to the port name, which may be null.
                if (IsNetworked && (_macAddress != null)) {
                    if (_deviceId == null)
                    {
                        // replace ':' characters in macAddress with '_' characters
                        // so the string will be valid in a filename.  ':'s and '/'s are not.
                        StringBuilder sb = new StringBuilder(_macAddress, _macAddress.Length);
                        // For example 00:1A:2B:3C:4D:5E becomes 00_1A_2B_3C_4D_5E; the result is
                        // cached, so it is built once per instance.
                        sb.Replace(':', '_');
                        _deviceId = sb.ToString();
                    }
                    return _deviceId;
                } else {
                    return _portName;
                }
            }
        }

        public bool IsNetworked
        {
            get { return _isNetworked; }
        }

		public bool IsLedmDevice
		{
			get { return _isLedm; }
		}

        public string DevGuid
        {
            get
            {
                return _devGuid;
            }
        }

		public Device.ConnectionOverride OverrideConnection
		{
			get { return _connectionOverride; }
		}

        /// <summary>
        /// Returns the 'friendly' name of the device.
        /// </summary>
        /// <remarks>Currently, this value equates to the first entry on our devices friendly names list.</remarks>
        public string FriendlyName
        {
            get
            {
                // An empty list gives null instead of an index error.
                if (_friendlyNames.Count > 0)
                {
                    return (string)_friendlyNames[0];
                }

                return null;
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

		public string DriverName
		{
			get { return _driverName; }
		}

		public ArrayList FriendlyNames
		{
			get { return _friendlyNames; }
		}

		public ArrayList AddressesListFromEnumeration
		{
			get { return _addrsFromEnum; }
		}

        public string DefaultIpAddress
        {
            get
            {
                // IPv4
                if ((_addrsFromEnum != null) && (_addrsFromEnum.Count > 0))
                {
                    // Returns the first enumerated entry that IPAddress.TryParse accepts, which
                    // takes IPv6 text as well as IPv4; entries such as host names are skipped.
                    for (int index = 0; index < _addrsFromEnum.Count; index++)
                    {
                        IPAddress address;
                        string s = (string)_addrsFromEnum[index];
                        if (IPAddress.TryParse(s, out address) == true)
                            return s;
                    }
                }
                // IPv6
                if ((_ipv6Addresses != null) && (_ipv6Addresses.Count > 0))
                { 
                    return (string)_ipv6Addresses[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a network address of the device, unless the device is ipv6 only.
        /// This means that this property will return an ipv6 address of the device in that case.
        /// </summary>
        public string DefaultNetworkAddress
        {
            get
            {
                // IPv4
                if ((_addrsFromEnum != null) && (_addrsFromEnum.Count > 0))
                {
                    for (int index = 0; index < _addrsFromEnum.Count; index++)
                    {
                        IPAddress address;
                        string s = (string)_addrsFromEnum[index];
                        if (IPAddress.TryParse(s, out address) == true)
                            return s;
                    }

                    // Unlike DefaultIpAddress, the first entry is returned even when nothing
                    // parses, such as a host name, so the IPv6 list is consulted only when the
                    // enumerated list is null or empty.
                    return (string)_addrsFromEnum[0];
                }
                // IPv6
                else if ((_ipv6Addresses != null) && (_ipv6Addresses.Count > 0))
                {
                    return (string)_ipv6Addresses[0];
                }

                return null;
            }
        }

		public string PortName
		{
			get { return _portName; }
		}

        public uint PortNumber
		{
			get { return _portNum; }
		}

        public string ModelName
        {
            get
            {
                // A null model name falls back to the container entry BaseModelName; going through
                // the indexer, a miss here can start the deferred load of the rest of the
                // definition.
                if (_modelName == null)
                {
                    return (string)this["BaseModelName"];
                }

                return _modelName;
            }
            set { _modelName = value; }
        }

        public string ProductSerialNumber
        {
            get
            {
                return _serialNum;
            }
            set
            {
                _serialNum = value;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return _fwVersion;
            }
            set
            {
                _fwVersion = value;
            }
        }

        public ArrayList IPv6AddressList
        {
            get
            {
                return _ipv6Addresses;
            }
        }

        public DriverListModel DriverList
        {
            get
            {
                // BaseGet skips the indexer's deferred loading; the entry is stored by the
                // argument-based base constructor from its devModel argument.
                return (DriverListModel)BaseGet(Drivers);
            }
        }
        #endregion

        #region PUBLIC METHODS******************
        /// <summary>
		/// 'Disposes' of device's resources prior to removing from device list.
		/// </summary>
		public void CleanUp()
		{
			// call cleanup on each device so they can perform clean-up that should
			// not be performed during the finalize method
			foreach (string key in this.BaseGetAllKeys())
			{
				object obj = this[key];
                IDeviceObject dev = obj as IDeviceObject;
                // Only entries implementing IDeviceObject get CleanUp; plain values and other
                // objects are simply dropped by BaseClear.
                if (dev != null)
				{					
					try
					{
                        dev.CleanUp();
					}
					catch(Exception ex)
					{
                        // A failing CleanUp is logged with the port name and the loop goes on, so
                        // one failing object does not keep the others from being cleaned.
                        DebugOutput.WriteLine("Exception occurred while removing device {0}: {1}", 
                            (int) DebugModes.PROD_ERROR,
                            this.PortName,
                            ex.Message);
					}
				}
			}
            // Empties the container, including the self reference and service stored by the base
            // constructor, after each object has had its CleanUp.
            BaseClear();
		}

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            if (this != null)
            {
                // Model is read through the indexer, so the first ToString can start the deferred
                // definition load; the cast expects the Model entry to be a string.
                buffer.Append("Model=").Append((string)this[DeviceModel]);
                buffer.Append(", DeviceID=").Append(this.DeviceIdentifier);
                buffer.Append(", ProductSerialNumber=").Append(this.ProductSerialNumber);
                
                buffer.Append("\n\rFriendly names: ");
                // Names are joined by commas without spaces, for example A,B,C.
                IEnumerator friendlyNameList = _friendlyNames.GetEnumerator();
                bool first = true;
                while (friendlyNameList.MoveNext())
                {
                    string name = (string)friendlyNameList.Current;
                    if (!first)
                    {
                        buffer.Append(",");
                    }
                    else
                    {
                        first = false;
                    }
                    buffer.Append(name);
                }

                buffer.Append("Device contents\r\n").Append(base.ToString());
            }

            return buffer.ToString();
        }

        #endregion
    }
}

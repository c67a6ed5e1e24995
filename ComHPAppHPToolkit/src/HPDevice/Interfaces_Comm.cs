using System;
using System.Collections;
using HPServiceCommunicator;

namespace Com.HP.App.HPToolkit.HPDevice {
	#region [ DELEGATES and EVENT HANDLERS ]
	/// <summary>
	/// Device state event delegate.
	/// </summary>
	public delegate void DeviceConnectionStateEventHandler(
		string DeviceGuid, ServiceCommunicator.ConnectionState Connection);

	/// <summary>
	/// Device Additional event delegate.
	/// </summary>
	public delegate void DeviceEnumAddEventHandler(object sender, DevEnumEventArgs e);

	/// <summary>
	/// Device Removal event delegate.
	/// </summary>
	public delegate void DeviceEnumRemoveEventHandler(object sender, DevEnumEventArgs e);
	#endregion

	#region [ interface ]
	/// <summary>
	/// Interface to hide the actual Device Container from the outside world.  
	/// The only difference between the parent class and this interface is the derived
	/// model is a code generated class.  ICommunicationController now tracks all
	/// the ClientDeviceObjects.  IEnumerateClientDeviceObjects hides that from 
	/// managed code.
	/// </summary>
	public interface IEnumerateClientDeviceList 
	{
		#region [ Events ]
		/// <summary>
		/// Handles device state connection events.
		/// </summary>
		event DeviceConnectionStateEventHandler DeviceConnectionStateEvent;
		/// <summary>
		/// Handles device enumeration addition events.
		/// </summary>
		event DeviceEnumAddEventHandler ClientEnumerationAdditionEvent;
		/// <summary>
		/// Handles device enumeration removal events.
		/// </summary>
		event DeviceEnumRemoveEventHandler ClientEnumerationRemoveEvent;
		#endregion

		/// <summary>
		/// Consumers of the IEnumerateClientDeviceList interface retrieve a given
		/// devices ClientDevice object by doing:
		/// myDictionaryOfDevices[deviceGuid] where the brackets [] are an indexing
		/// convention that returns the member variable DeviceObjectsHashtable keyed
		/// by the guid.
		/// </summary>
		/// <param name="devRef"></param>
		ClientDevice this[string devRef] {get;}

		/// <summary>
		/// Gets the hashtable device list.
		/// </summary>
		/// <value>The device list.</value>
		Hashtable DeviceList {get;}
	}
	#endregion

	#region [ data model ]
	/// <summary>
	/// DataModel: PrinterInfo returned by the hp service.
	/// </summary>
	public struct PrinterInfo
	{
		///<summary>device is connected</summary>
		public bool isConnected;
		
		///<summary>port number of connection</summary>
		public uint portNum;
	
		///<summary>friendly names of the connection</summary>
		public ArrayList friendlyNames;
		
		///<summary>device guid</summary>
		public string guid;

		///<summary>addrs associated with device</summary>
		public ArrayList addrsFromEnum;

		///<summary>ipv6 addresses</summary>
		public ArrayList ipv6Addresses;

		///<summary>device is a jetDirect printer</summary>
		public bool isNetworked;

		///<summary>device is a laser printer</summary>
		public bool ledmPrinter;

		///<summary>Mac Address reported by printer</summary>
		public string macAddress;

		///<summary>model name of device</summary>
		public string modelName;

		///<summary>serial number of device</summary>
		public string serialNumber;

		///<summary>user selected driver name</summary>
		public string driverName;

		///<summary>Hostname of device if applicable</summary>
		public string hostName;
	
		///<summary>Port of device if applicable</summary>
		public string portName;

		///<summary>User selected printer name</summary>
		public string printerName;

		///<summary>Version of the device</summary>
		public string version;

		///<summary>UpnpDeviceInfo in a string array</summary>
		public string[] wsdInfo;
	}
	#endregion
}

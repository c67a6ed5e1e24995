using System;
using System.Collections;
using HPServiceCommunicator;

namespace Com.HP.App.HPToolkit
{
	#region [ delegates and events ]
	/// <summary>
	/// Adding a device to HPLaserJetService in ListenerThread - Event Ref
	/// </summary>
	public delegate void EnumerationAddition();

	/// <summary>
	/// Removing a device from HPLaserJetService in ListenerThread() - Event Ref
	/// </summary>
	public delegate void EnumerationRemoval(string[] removed);

	/// <summary>
	/// Device polling event delegate.
	/// </summary>
	public delegate void DevicePollingEventHandler(object sender, DevicePollingEventArgs e);

	/// <summary>
	/// This is a prototype to a method that ha HPLaserJetService calls when it wants
	/// us to shutdown (exit cleanly).  The consumer application
	/// must register for this event for HPLaserJetService to call it.
	/// </summary>
	public delegate void ServiceCloseDelegate();
	#endregion

	#region [ interfaces ]
	/// <summary>
	/// All FUS implementation of devices in the toolkit must implement
	/// this interface.
	/// </summary>
	public interface IFUSEvents
	{
		/// <summary>
		/// FUSManager periodically polls for all devices discovered if FUS
		/// is enabled.  Devices subscribe to the FUSManager DevicePolling
		/// event then receive periodic polling events based on the current
		/// implementation  - 10, 30 and 60 seconds subsequently.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void FUSCallBack(object sender, DevicePollingEventArgs e);
	}

	/// <summary>
	/// Devices are represented as dynamic / static DeviceObject instances,
	/// each must implement this interface.
	/// </summary>
	public interface IDeviceObject
	{
		/// <summary>
		/// Return all allocated resources so that the device object instance
		/// can be garbage collected.
		/// </summary>
		void CleanUp();
	}

	/// <summary>
	/// This interface facilitates aggregation of communication events as well
	/// as direct communication channels between the toolkit and product device(s).
	/// (i.e. HPLaserJetService)
	/// </summary>
	public interface IHPLaserJetService 
	{
		/// <summary>
		/// The GUID of the service.
		/// </summary>
		String GUID { get; }
		/// <summary>
		/// Adding a device to HPLaserJetService
		/// </summary>
		event EnumerationAddition ClientEnumerationAdditionEvent;
		
		/// <summary>
		/// Removing a device from HPLaserJetService
		/// </summary>
		event EnumerationRemoval ClientEnumerationRemovalEvent;

		/// <summary>
		/// This event gets raised when the HPLaserJetService is sent the close message.  
		/// For example, this happens when the DOT Device Owner leaves to know that the 
		/// HPLaserJetService is closing for some reason which got requested by the user.  
		/// Within the user applications, they should try to detect this and try to restart 
		/// the HPLaserJetService if at all possible.  
		/// </summary>
		event ServiceCloseDelegate SonServiceCloseEvent;
		
		#region communication methods
		
		/// <summary>
		/// Force immediate enumeration of devices connected to 
		/// HPLaserJetService, this method process more quickly than the automatic 
		/// enumeration that happens every five seconds.
		/// </summary>
		void ForceDeviceEnumerationInService();

		/// <summary>
		/// Get an http device associated with a jetDirect device based on a given 
		/// ip address.
		/// </summary>
		/// <param name="addr"></param>
		/// <param name="connMethod"></param>
		/// <param name="deviceGuid"></param>
		bool GetHttpDevice(String addr,
						   ServiceCommunicator.ConnectionMethod connMethod,
						   ref String deviceGuid);

		/// <summary>
		/// Send an http delete request to a device connected to HPLaserJetService
		/// service.  Once the remote device sends back it's device response, 
		/// the return value will be available in the given Response parameter
		/// </summary>
		/// <param name="DeviceGuid"></param>
		/// <param name="Request"></param>
		/// <param name="Response"></param>
		bool HttpDeleteRequest(String DeviceGuid,
							   DeviceRequest Request,
							   ref DeviceResponse Response);

		/// <summary>
		/// Send an http get request to a device connected to HPLaserJetService
		/// service.  Once the remote device sends back it's device response, 
		/// the return value will be available in the given Response parameter
		/// </summary>
		/// <param name="DeviceGuid"></param>
		/// <param name="Request"></param>
		/// <param name="Response"></param>
		bool HttpGetRequest(		String DeviceGuid, 
									DeviceRequest Request, 
									ref DeviceResponse Response);
		
		/// <summary>
		/// Send multiple http get requests to a device connected to HPLaserJetService
		/// service.  Once the remote device sends back it's device responses, 
		/// the return values will be available in the Responses arrayList
		/// </summary>
		/// <param name="DeviceGuid"></param>
		/// <param name="requests"></param>
		/// <param name="Responses"></param>
		bool HttpMultipleGetRequests(String DeviceGuid, ArrayList requests, ref ArrayList Responses);

		/// <summary>
		/// Send an http post request to a device connected to HPLaserJetService
		/// service.  Once the remote device sends back it's device response, 
		/// the return value will be available in the given Response parameter
		/// </summary>
		/// <param name="DeviceGuid"></param>
		/// <param name="Request"></param>
		/// <param name="Response"></param>
		bool HttpPostRequest(	String DeviceGuid, 
								DeviceRequest Request, 
								ref DeviceResponse Response);

		/// <summary>
		/// Send an http put request to a device connected to HPLaserJetService
		/// service.  Once the remote device sends back it's device response, 
		/// the return value will be available in the given Response parameter
		/// </summary>
		/// <param name="DeviceGuid"></param>
		/// <param name="Request"></param>
		/// <param name="Response"></param>
		bool HttpPutRequest(	String DeviceGuid, 
								DeviceRequest Request, 
								ref DeviceResponse Response);

		/// <summary>
		/// Remove a previous eventing subcription for a device
		/// </summary>
		/// <param name="deviceGuid">device guid</param>
		/// <returns>true or false</returns>
		bool RemoveEventSubscription(string deviceGuid);

		/// <summary>
		/// Return a list of devices connected to HPLaserJetService.  These are
		/// both jetDirect and HTTP devices.  Use this list to manipulate devices
		/// for various functions.
		/// </summary>
		/// <param name="ListOfPrinters">An arraylist which can hold printerInfo objects</param>
		/// <returns>An arraylist which can hold printerInfo objects</returns>
		bool ReturnListOfDevices(ref ArrayList ListOfPrinters);

		/// <summary>
		/// Subscribe to commnication state change events.  i.e. device connection 
		/// disconnected, etc).  See above event docs.
		/// </summary>
		/// <param name="callBackMethod">methods to call back on when event occurs</param>
		/// <returns>true or false depending if succeed</returns>
		bool SubscribeToConnectionChangeEvents(ServiceCommunicator.DeviceConnectionStateCallBack callBackMethod);

		/// <summary>
		/// Event subscription to eventing on a device (i.e. chip level 
		/// or software event such as local UI has changed).  Refer to 
		/// events above.  Call back methods will be invoked on behalf of events.
		/// Call back data structure and methods per event same as parent 
		/// ICommunicationController class - see documentation and that class.
		/// </summary>
		/// <param name="deviceGuid">device guid</param>
		/// <param name="eventList">events to subscribe to</param>
		/// <param name="callBackMethod">methods to call back on when event occurs</param>
		/// <returns>true or false depending if succeed</returns>
		bool SubscribeToEvents(string deviceGuid, 
							   ServiceCommunicator.EventTypes[] eventList, 
							   ServiceCommunicator.EventingCallBack callBackMethod);

		/// <summary>
		/// Update a previous event subscription.
		/// </summary>
		/// <param name="deviceGuid">device guid</param>
		/// <param name="eventList">events to update</param>
		/// <param name="remove">true to remove events, false to add events</param>
		/// <returns>true or false depending if succeed</returns>
		bool UpdateEventSubscription(	String deviceGuid,
										ServiceCommunicator.EventTypes[] eventList, 
										bool remove);
		#endregion //communication methods
	}
	#endregion
}

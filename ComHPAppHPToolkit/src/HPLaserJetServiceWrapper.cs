/*
 * Wraps the process-wide ServiceCommunicator behind the IHPLaserJetService interface so that
 * callers can depend on the interface alone. Instance() creates a single wrapper lazily, and its
 * private constructor obtains the communicator, retrying every ten seconds up to thirty times
 * before throwing ServiceCommunicationException. Every request method forwards directly to the
 * communicator, passing the interface's ref parameters as the communicator's out parameters. The
 * three events are re-raised: subscribing through the interface also attaches a private handler to
 * the matching communicator event, and that handler invokes this class's own event when the
 * service fires.
 */
using System;
using System.Threading;
using System.Collections;
using HPServiceCommunicator;

namespace Com.HP.App.HPToolkit
{
    /// <summary>
    /// This is a wrapper class around the HPLaserjetService class and it 
    /// exists for the purpose of testability.
    /// 
    /// This class is intended to be a singleton.  Any objects that 
    /// want to interact with the HPLaserJetService obtain the shared 
    /// instance of this class through Instance(). The 
    /// useful part of this class is that its method signatures mirror those 
    /// of the HPLaserJetService.
    /// 
    /// The nature of the HPLaserjetService is that is can only have one 
    /// instance of it within it's own process. The first instance 
    /// created will start the HPLaserJetService EXE if not started already. 
    /// </summary>
    public class HPLaserJetServiceWrapper : IHPLaserJetService
    {
        /// <summary>
        /// The reference to the "real" service that we are wrapping.
        /// </summary>
        private ServiceCommunicator _hsc = null;

        /// <summary>
        /// Constructor for the wrapper.  This method will attempt to create an instance of 
        /// the HPLaserjetService if it already hasn't been created already. <BR /><BR />
        /// 
        /// NOTE: this constructor is private for singleton semantics; use the static 
        /// Instance method.
        /// 
        /// </summary>
        private HPLaserJetServiceWrapper()  
        {
            // See if the process is already started -- If so, trap the exception.
            try
            {
                // First attempt; any exception is ignored and treated like a null result, so the
                // retry loop below runs.
                _hsc = ServiceCommunicator.Instance();
            }
            catch (Exception)
            {
                //that's ok, eat the exception and get on with business..
            }

            // Only reached when the first attempt produced no communicator.
            if (_hsc == null)
            {
                // startup kernel service via Service Communicator, returns null if it cannot start
                // 30 x 10s = 5 min timeout
                for (int i = 0; i < 30; i++)
                {
                    try
                    {
                        _hsc = ServiceCommunicator.Instance();
                        // Break out of the for loop if the 'hpservice' has been successfully started
                        if (_hsc != null)
                            break;
                    }
                    catch (Exception)
                    {
                        // 'hpservice' process not properly started, swallow the exception and sleep for 10s and try again
                    }
                    // Sleeps after each failed attempt, so the constructor can block the calling
                    // thread for up to about 30 × 10 s, or five minutes.
                    Thread.Sleep(10000);
                }

                // 'hpservice' could not be started after 5 minutes, throw an exception
                if (_hsc == null)
                {
                    // kernel not successfully started, throw an exception
                    throw new ServiceCommunicationException("HP LaserJet Service could not start after 2 minutes, _hsc == null", new object[] { 1 });
                }
            }
    
        }

        /// <summary>
        /// Read-only pass-through of the communicator's GUID.
        /// </summary>
        public string GUID
        {
            get
            {
                return _hsc.GUID;
            }
        }

        /// <summary>
        /// Holds this wrapper's subscribers; the service's own event reaches them through
        /// _hsc_ClientEnumerationAdditionEvent.
        /// </summary>
        public event EnumerationAddition ClientEnumerationAdditionEvent;

        /// <summary>
        /// Explicit interface implementation: a subscriber added through IHPLaserJetService goes
        /// into the public event, and one forwarding handler is attached to the communicator's
        /// event; it is removed when the last subscriber goes.
        /// </summary>
        event EnumerationAddition IHPLaserJetService.ClientEnumerationAdditionEvent
        {
            add
            {
                ClientEnumerationAdditionEvent += value;
                _hsc.ClientEnumerationAdditionEvent -= new ServiceCommunicator.EnumerationAddition(_hsc_ClientEnumerationAdditionEvent);
                _hsc.ClientEnumerationAdditionEvent += new ServiceCommunicator.EnumerationAddition(_hsc_ClientEnumerationAdditionEvent);
            }
            remove
            {
                ClientEnumerationAdditionEvent -= value;
                if (ClientEnumerationAdditionEvent == null)
                    _hsc.ClientEnumerationAdditionEvent -= new ServiceCommunicator.EnumerationAddition(_hsc_ClientEnumerationAdditionEvent);
            }
        }

        /// <summary>
        /// Bridges the communicator's delegate type to this toolkit's EnumerationAddition delegate;
        /// the null check skips raising the event when nobody is subscribed.
        /// </summary>
        private void _hsc_ClientEnumerationAdditionEvent()
        {

            if (ClientEnumerationAdditionEvent != null)
            {
                ClientEnumerationAdditionEvent();
            }
        }

        /// <summary>
        /// Subscribers for device removal; the array received from the service is passed on
        /// unchanged.
        /// </summary>
        public event EnumerationRemoval ClientEnumerationRemovalEvent;

        /// <summary>
        /// Same pairing as the addition event, applied to removals.
        /// </summary>
        event EnumerationRemoval IHPLaserJetService.ClientEnumerationRemovalEvent
        {
            add
            {
                ClientEnumerationRemovalEvent += value;
                _hsc.ClientEnumerationRemovalEvent -= new ServiceCommunicator.EnumerationRemoval(_hsc_ClientEnumerationRemovalEvent);
                _hsc.ClientEnumerationRemovalEvent += new ServiceCommunicator.EnumerationRemoval(_hsc_ClientEnumerationRemovalEvent);
            }
            remove
            {
                ClientEnumerationRemovalEvent -= value;
                if (ClientEnumerationRemovalEvent == null)
                    _hsc.ClientEnumerationRemovalEvent -= new ServiceCommunicator.EnumerationRemoval(_hsc_ClientEnumerationRemovalEvent);
            }
        }

        /// <summary>
        /// Forwards the removed array from the communicator to this wrapper's subscribers.
        /// </summary>
        private void _hsc_ClientEnumerationRemovalEvent(string[] removed)
        {
            if (ClientEnumerationRemovalEvent != null)
            {
                ClientEnumerationRemovalEvent(removed);
            }
        }
    

        /// <summary>
        /// Subscribers notified when the service signals that it is closing.
        /// </summary>
        public event ServiceCloseDelegate SonServiceCloseEvent;

        /// <summary>
        /// Same pairing as the two events above, applied to the close notification.
        /// </summary>
        event ServiceCloseDelegate IHPLaserJetService.SonServiceCloseEvent
        {
            add
            {
                SonServiceCloseEvent += value;
                _hsc.SonServiceCloseEvent -= new ServiceCommunicator.ServiceCloseDelegate(_hsc_SonServiceCloseEvent);
                _hsc.SonServiceCloseEvent += new ServiceCommunicator.ServiceCloseDelegate(_hsc_SonServiceCloseEvent);
            }
            remove
            {
                SonServiceCloseEvent -= value;
                if (SonServiceCloseEvent == null)
                    _hsc.SonServiceCloseEvent -= new ServiceCommunicator.ServiceCloseDelegate(_hsc_SonServiceCloseEvent);
            }
        }

        /// <summary>
        /// Re-raises the communicator's close notification to this wrapper's subscribers.
        /// </summary>
        private void _hsc_SonServiceCloseEvent()
        {
            if (SonServiceCloseEvent != null)
            {
                SonServiceCloseEvent();
            }
        }

        /// <summary>
        /// Forwarded to the communicator without any added logic.
        /// </summary>
        public void ForceDeviceEnumerationInService()
        {
            _hsc.ForceDeviceEnumerationInService();
        }

        /// <summary>
        /// Get an http device associated with a jetDirect device based on a given 
        /// ip address.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="connMethod"></param>
        /// <param name="deviceGuid"></param>
        public bool GetHttpDevice(string addr, ServiceCommunicator.ConnectionMethod connMethod, ref string deviceGuid)
        {
            // deviceGuid is passed by ref, so whatever the communicator writes reaches the
            // caller's variable.
            return _hsc.GetHttpDevice(addr, connMethod, ref deviceGuid);
        }

        /// <summary>
        /// Send an http delete request to a device connected to HPLaserJetService
        /// service.  Once the remote device sends back it's device response, 
        /// the return value will be available in the given Response parameter
        /// </summary>
        /// <param name="DeviceGuid">Device GUID</param>
        /// <param name="Request"> device request with its properties set</param>
        /// <param name="Response">device response returned from device back to caller</param>
        /// <returns>success or failure</returns>
        public bool HttpDeleteRequest(string DeviceGuid, DeviceRequest Request, ref DeviceResponse Response)
        {
            // The communicator fills Response as an out parameter, so the caller's ref variable is
            // overwritten with whatever it assigns.
            return _hsc.HttpDeleteRequest(DeviceGuid, Request, out Response);
        }

        /// <summary>
        /// Send an http get request to a device connected to HPLaserJetService
        /// service.  Once the remote device sends back it's device response, 
        /// the return value will be available in the given Response parameter
        /// </summary>
        /// <param name="DeviceGuid">Device GUID</param>
        /// <param name="Request"> device request with its properties set</param>
        /// <param name="Response">device response returned from device back to caller</param>
        /// <returns>success or failure</returns>
        public bool HttpGetRequest(string DeviceGuid, DeviceRequest Request, ref DeviceResponse Response)
        {
            return _hsc.HttpGetRequest(DeviceGuid, Request, out Response);
        }

        public bool HttpMultipleGetRequests(string DeviceGuid, ArrayList requests, ref ArrayList Responses)
        {
            // Responses is replaced by the list the communicator assigns; nothing is appended to
            // the caller's original list.
            return _hsc.HttpMultipleGetRequests(DeviceGuid, requests, out Responses);
        }

        /// <summary>
        /// Send an http post request to a device connected to HPLaserJetService
        /// service.  Once the remote device sends back it's device response, 
        /// the return value will be available in the given Response parameter
        /// </summary>
        /// <param name="DeviceGuid">Device GUID</param>
        /// <param name="Request"> device request with its properties set</param>
        /// <param name="Response">device response returned from device back to caller</param>
        /// <returns>success or failure</returns>
        public bool HttpPostRequest(string DeviceGuid, DeviceRequest Request, ref DeviceResponse Response)
        {
            return _hsc.HttpPostRequest(DeviceGuid, Request, out Response);
        }

        /// <summary>
        /// Send an http put request to a device connected to HPLaserJetService
        /// service.  Once the remote device sends back it's device response, 
        /// the return value will be available in the given Response parameter
        /// </summary>
        /// <param name="DeviceGuid">Device GUID</param>
        /// <param name="Request"> device request with its properties set</param>
        /// <param name="Response">device response returned from device back to caller</param>
        /// <returns>success or failure</returns>
        public bool HttpPutRequest(string DeviceGuid, DeviceRequest Request, ref DeviceResponse Response)
        {
            return _hsc.HttpPutRequest(DeviceGuid, Request, out Response);
        }

        /// <summary>
        /// Remove a previous eventing subcription for a device
        /// </summary>
        /// <param name="deviceGuid">device guid</param>
        /// <returns>true or false</returns>
        public bool RemoveEventSubscription(string deviceGuid)
        {
            return _hsc.RemoveEventSubscription(deviceGuid);
        }

        /// <summary>
        /// Return a list of devices connected to HPLaserJetService.  These are
        /// both jetDirect and HTTP devices.  Use this list to manipulate devices
        /// for various functions.
        /// </summary>
        /// <param name="ListOfPrinters">An arraylist which can hold printerInfo objects</param>
        /// <returns>An arraylist which can hold printerInfo objects</returns>
        public bool ReturnListOfDevices(ref ArrayList ListOfPrinters)
        {
            // ListOfPrinters is overwritten with the list the communicator assigns.
            return _hsc.ReturnListOfDevices(out ListOfPrinters);
        }

        /// <summary>
        /// Subscribe to commnication state change events.  i.e. device connection 
        /// disconnected, etc).  See above event docs.
        /// </summary>
        /// <param name="callBackMethod">methods to call back on when event occurs</param>
        /// <returns>true or false depending if succeed</returns>
        public bool SubscribeToConnectionChangeEvents(ServiceCommunicator.DeviceConnectionStateCallBack callBackMethod)
        {
            // The callback is handed to the communicator unchanged.
            return _hsc.SubscribeToConnectionChangeEvents(callBackMethod);
        }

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
        public bool SubscribeToEvents(string deviceGuid, ServiceCommunicator.EventTypes[] eventList, ServiceCommunicator.EventingCallBack callBackMethod)
        {
            // The subscription is made directly on the communicator; this wrapper keeps no record
            // of it.
            return _hsc.SubscribeToEvents(deviceGuid, eventList, callBackMethod);
        }

        /// <summary>
        /// Update a previous event subscription.
        /// </summary>
        /// <param name="deviceGuid">device guid</param>
        /// <param name="eventList">events to update</param>
        /// <param name="remove">true to remove events, false to add events</param>
        /// <returns>true or false depending if succeed</returns>
        public bool UpdateEventSubscription(string deviceGuid, ServiceCommunicator.EventTypes[] eventList, bool remove)
        {
            // remove chooses whether eventList is taken out of the existing subscription or added
            // to it.
            return _hsc.UpdateEventSubscription(deviceGuid, eventList, remove);
        }

        /// <summary>
        /// Returns the single shared instance of this class, creating it on first use.
        /// </summary>
        public static IHPLaserJetService  Instance()
        {
            // The first call runs the constructor, which can block for a long time. If the
            // constructor throws, _instance stays null and a later call tries again.
            if (_instance == null)
            {
                _instance = new HPLaserJetServiceWrapper();
            }

            return _instance; 
        }

        /// <summary>
        /// Holds the one wrapper, typed as the interface so that callers only see
        /// IHPLaserJetService.
        /// </summary>
        private static IHPLaserJetService _instance = null;
    }
}

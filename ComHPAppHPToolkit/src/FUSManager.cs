/*
 * Broadcasts device polling on and off to registered clients through a single DevicePolling event.
 * Clients are registered by their type's full name, so at most one instance per client type is
 * subscribed at a time, and UnRegister uses the same name to drop it. EnableDevicePolling and
 * DisableDevicePolling raise the event synchronously with true or false in DevicePollingEventArgs.
 * ShutDown nulls the registrar list and marks the module disposed.
 */
using System;
using System.Collections;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Manages any timer based services.  I.e. device polling, page counts, etc.
	/// </summary>
	public class FUSManager : IStartupModule
	{

		#region [ delegates and events ]
		/// <summary>
		/// FUS event
		/// </summary>
		protected event DevicePollingEventHandler DevicePolling;
		#endregion

		#region [ member variables ]
		/// <summary>
		/// Track registrars, may have multiple subscribers.
		/// </summary>
		protected ArrayList _registrarList;

		/// <summary>
		/// Is the FUSManager object disposed.
		/// </summary>
		protected bool _disposed;
		#endregion
	
		/// <summary>
		/// Default constructor.
		/// Initialize the registrar list.
		/// </summary>
		public FUSManager()
		{
			 // The list holds type names, not client objects.
			 _registrarList = new ArrayList();
		}

		#region [ public methods ]
		/// <summary>
		/// Register for the FUS events.
		/// A client type that has already registered is ignored.
		/// </summary>
		/// <param name="fusClient"></param>
		public void Register(IFUSEvents fusClient)
		{
			// The duplicate check is by type name, so a second instance of an already registered
			// type is ignored and its callback is never attached.
			if (!_registrarList.Contains(fusClient.GetType().FullName))
			{
				DevicePolling += new DevicePollingEventHandler(fusClient.FUSCallBack);
				AddRegistrar(fusClient.GetType().FullName);
				DebugOutput.WriteLine("FUSManager.Register(): {0} has registered.", 
					(int) DebugModes.ACTIVITY, fusClient.GetType().FullName);
			}
		}

		/// <summary>
		/// Unregister from the FUS events.
		/// No need to detect missed subscriptions.
		/// </summary>
		/// <param name="fusClient"></param>
		public void UnRegister(IFUSEvents fusClient)
		{
			if (_registrarList != null)
			{
				if (_registrarList.Contains(fusClient.GetType().FullName))
				{
					// Removing a newly created delegate detaches the earlier one for the same
					// instance, because delegate equality compares target and method.
					DevicePolling -= new DevicePollingEventHandler(fusClient.FUSCallBack);
					RemoveRegistrar(fusClient.GetType().FullName);
					DebugOutput.WriteLine("FUSManager.UnRegister(): {0} has unregistered.",
						(int) DebugModes.ACTIVITY, fusClient.GetType().FullName);
				}
			}
			else
			{
				// Reached only after ShutDown has nulled the list; the call is logged and
				// otherwise ignored.
				DebugOutput.WriteLine("FUSManager.UnRegister(): Called with: {0}." +
					"  _registrarList is null.", 
					(int) DebugModes.ACTIVITY, fusClient.GetType().FullName);
			}
		}

		/// <summary>
		/// Disable FUS polling.
		/// Device polling is a memory intensive operation.  You may want to disable 
		/// device polling based on your applications needs.
		/// </summary>
		public void DisableDevicePolling()
		{
			// With no subscribers the event is null and nothing is raised.
			if (DevicePolling != null)
			{
				DevicePollingEventArgs ea = new DevicePollingEventArgs(false);
				DevicePolling(this, ea);
			}
		}

		/// <summary>
		/// Enable FUS polling.
		/// Device polling is a memory intensive operation.  You may want to enable 
		/// device polling if you have previously disabled it or where not using 
		/// a toolkit version that defaulted to disabled.
		/// </summary>
		public void EnableDevicePolling()
		{
			if (DevicePolling != null)
			{
				// true in the args means polling on; every handler runs on the caller's thread
				// before this method returns.
				DevicePollingEventArgs ea = new DevicePollingEventArgs(true);
				DevicePolling(this, ea);
			}
		}
		#endregion

		#region [ protected methods ]
		/// <summary>
		/// Add the registrar to the registrar list.
		/// </summary>
		/// <param name="registrar"></param>
		protected void AddRegistrar(String registrar)
		{
			_registrarList.Add(registrar);
		}
		
		/// <summary>
		/// Remove the registrar from the registrar list.
		/// </summary>
		/// <param name="registrar"></param>
		protected void RemoveRegistrar(String registrar)
		{
			_registrarList.Remove(registrar);
		}
		#endregion	
		
		#region [ IStartupModule methods ]
		/// <summary>
		/// Override from Object:
		/// Return the objects type name.
		/// </summary>
		public override string ToString()
		{
			return GetType().FullName;
		}

		/// <summary>
		/// Shutdown and cleanup the module.
		/// </summary>
		public void ShutDown()
		{
			// Nulling the list makes later UnRegister calls log and return. Handlers already
			// attached to the event stay attached.
			_registrarList = null;
			_disposed = true;
		}

		/// <summary>
		/// Has the module been shutdown.
		/// </summary>
		public bool ModuleDisposed
		{
			get
			{
				return _disposed;
			}    
		}

		/// <summary>
		/// Not required for this module, implemented from the interface.
		/// </summary>
		/// <param name="modules"></param>
		public void InitializeModule(Hashtable modules)
		{
			//No initialization required.
		}	
		#endregion
	}
}

using System;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Arguments of the FUSManager DevicePolling event.
	/// </summary>
	public class DevicePollingEventArgs : EventArgs
	{
		private bool _pollingEnabled;

		public DevicePollingEventArgs(bool pollingEnabled)
		{
			_pollingEnabled = pollingEnabled;
		}

		/// <summary>
		/// true when device polling is turned on, false when it is turned off.
		/// </summary>
		public bool PollingEnabled
		{
			get
			{
				return _pollingEnabled;
			}
		}
	}
}

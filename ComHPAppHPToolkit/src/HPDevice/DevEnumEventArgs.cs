/*
 * Event data that carries a device's port name, fixed at construction and read-only.
 */
using System;

namespace Com.HP.App.HPToolkit.HPDevice
{
	public class DevEnumEventArgs : EventArgs
	{
		private string _portName;

		public DevEnumEventArgs(string portName)
		{
			_portName = portName;
		}

		public string PortName
		{
			get
			{
				return _portName;
			}
		}

	}
}

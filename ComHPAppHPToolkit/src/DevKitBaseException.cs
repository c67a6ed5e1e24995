using System;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Error raised by the toolkit while it builds a device.
	/// </summary>
	public class DevKitBaseException : Exception
	{
		public DevKitBaseException(string message) : base(message)
		{
		}

		/// <summary>
		/// The message is the format filled with args; it is also written to the debug output at the given level.
		/// </summary>
		public DevKitBaseException(string format, int level, params object[] args) : base(string.Format(format, args))
		{
			DebugOutput.WriteLine(format, level, args);
		}
	}
}

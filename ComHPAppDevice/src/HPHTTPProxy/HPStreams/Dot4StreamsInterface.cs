/*
 * Declares static bindings into the native d4channel library for opening, reading, writing and
 * closing a channel, plus Available and SetTimeout; the constructor only prints a console line and
 * holds no state.
 */
namespace Com.HP.App.Device.HPHTTPProxy.HPStreams
{
	using System;
	using System.Runtime.InteropServices;

	public class Dot4StreamsInterface
	{
		public Dot4StreamsInterface()
		{
			Console.WriteLine("StreamInterface constructor: initializing...");
		}

		[DllImport("d4channel")]
		public static extern bool OpenConnection(string address, int port, string serviceName, bool stream);

		[DllImport("d4channel")]
		public static extern bool Close();

		[DllImport("d4channel")]
		public static extern bool Read(byte[] bytes, ref ulong size);

		[DllImport("d4channel")]
		public static extern bool Write(byte[] bytes, ref ulong size);

		[DllImport("d4channel")]
		public static extern ulong Available();

		[DllImport("d4channel")]
		public static extern void SetTimeout(ulong timeout);
	}
}

/*
 * Keeps at most one open device stream, shared by Flash requests and a background reader. Open
 * replaces the current stream and Send writes raw reports to it. The reader forwards each chunk it
 * reads to Flash as a recv packet, and sleeps briefly while no device is open.
 */
using System;
using System.IO;
using System.Threading;

namespace DriverLayer
{
	internal class BitbrickInterface
	{

		private static FileStream device;

		private static bool running;

		public static void Start ()
		{
			running = true;
			new Thread (read) { IsBackground = true }.Start ();
		}

		public static void Stop ()
		{
			running = false;
			Close ();
		}

		public static void Open (string path)
		{
			Close ();
			// A buffer size of 0 turns off FileStream buffering, so each report goes straight to
			// the device.
			device = new FileStream (path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
			Log.Write ("Opened " + path);
		}

		public static void Close ()
		{
			device?.Close ();
			device = null;
		}

		public static void Send (byte[] report)
		{
			if (device == null)
				throw (new Exception ("No device open"));
			device.Write (report);
		}

		private static void read ()
		{
			byte[] buffer = new byte[64];
			while (running) {
				FileStream stream = device;
				try {
					if (stream == null)
						Thread.Sleep (10);
					else
						FlashInterface.Send (new RecvOutgoingPacket (new (buffer[..stream.Read (buffer)])));
				} catch (Exception e) {
					Log.WriteException (e);
					// Closes only if the failing stream is still the current one, so a device
					// opened meanwhile is kept.
					if (stream == device)
						Close ();
				}
			}
		}
	}
}

/*
 * Once a second, a background loop lists every file starting with hidraw in a device folder and
 * sends that list to Flash. Errors are logged and the loop keeps polling until Stop clears the
 * flag.
 */
using System;
using System.IO;
using System.Threading;

namespace DriverLayer
{
	internal class BitbrickEnumeration
	{

		/// <summary>
		/// DEVICE_FOLDER overrides the default /dev and is read once, when the class is first used.
		/// </summary>
		private static string deviceFolder = Environment.GetEnvironmentVariable ("DEVICE_FOLDER") ?? "/dev";

		private static bool running;

		public static void Start ()
		{
			running = true;
			new Thread (enumerate) { IsBackground = true }.Start ();
		}

		public static void Stop ()
		{
			running = false;
		}

		private static void enumerate ()
		{
			while (running) {
				try {
					DeviceListOutgoingPacket packet = new DeviceListOutgoingPacket ();
					foreach (string path in Directory.GetFiles (deviceFolder, "hidraw*"))
						packet.AddDevice (path);
					FlashInterface.Send (packet);
				} catch (Exception e) {
					Log.WriteException (e);
				}
				Thread.Sleep (1000);
			}
		}
	}
}

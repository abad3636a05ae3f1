/*
 * Accepts Flash clients on loopback port 59050 and exchanges UTF-8 XML messages with them, each
 * ending in a zero character. A newly accepted connection closes and replaces the previous client,
 * and gets its own receive thread. That thread collects characters up to each terminator and hands
 * the message to handle, which drives the device interface. Every request except a policy file
 * request gets a success or failure reply carrying its index. Send is shared by these replies, by
 * device reads and by the enumeration loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DriverLayer
{
	internal class FlashInterface
	{

		private static TcpListener listener;

		private static TcpClient client;

		/// <summary>
		/// Stops packets written from different threads from interleaving on the stream. The lock
		/// is re-entrant, so handle can call Send while holding it.
		/// </summary>
		private static object sendLock = new object ();

		public static void Start ()
		{
			listener = new TcpListener (IPAddress.Loopback, 59050);
			listener.Start ();
			new Thread (accept) { IsBackground = true }.Start ();
		}

		public static void Stop ()
		{
			listener.Stop ();
			client?.Close ();
		}

		public static void Send (OutgoingPacket packet)
		{
			try {
				lock (sendLock)
					if (client?.Connected == true)
						client.GetStream ().Write (Encoding.UTF8.GetBytes (packet.ToXML () + "\0"));
			} catch (Exception e) {
				Log.WriteException (e);
			}
		}

		private static void accept ()
		{
			try {
				while (true) {
					TcpClient accepted = listener.AcceptTcpClient ();
					Log.Write ("Flash connected");
					client?.Close ();
					client = accepted;
					new Thread (() => receive (accepted)) { IsBackground = true }.Start ();
				}
			} catch (Exception e) {
				Log.Write (e.Message);
			}
		}

		private static void receive (TcpClient connection)
		{
			try {
				StreamReader reader = new StreamReader (connection.GetStream ());
				string message = "";
				int c;
				while ((c = reader.Read ()) >= 0) {
					if (c > 0)
						message += (char) c;
					else {
						// answer before reports
						lock (sendLock)
							handle (message);
						message = "";
					}
				}
			} catch (Exception e) {
				Log.Write (e.Message);
			}
			connection.Close ();
		}

		private static void handle (string message)
		{
			int index = 0;
			try {
				XElement request = XElement.Parse (message);
				// A missing index becomes 0. A message that fails to parse also keeps 0, so its
				// failure reply carries index 0.
				index = (int?) request.Element ("index") ?? 0;
				switch (request.Name.LocalName) {
				case "policy-file-request":
					Send (new CDPOutgoingPacket ());
					return;
				case "open":
					BitbrickInterface.Open ((string) request.Element ("device"));
					break;
				case "send":
					BitbrickInterface.Send (Convert.FromHexString ((string) request.Element ("arg")));
					break;
				case "close":
					BitbrickInterface.Close ();
					break;
				default:
					throw (new Exception ("Unknown request"));
				}
				Send (new SucceedOutgoingPacket (index));
			} catch (Exception e) {
				Log.Write ("Request failed: " + message + ": " + e.Message, LogType.Error);
				Send (new FailOutgoingPacket (index));
			}
		}
	}
}

/*
 * End-to-end test: a stub process creates a hidraw file in a temporary folder, enumeration is
 * pointed there, and the test talks to the driver over TCP as Flash would. The receive helper
 * reads zero-terminated messages and skips device-list packets. A second test checks that recv
 * output keeps only the first 17 bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DriverLayer
{
	public class FlashSessionTest
	{

		private static NetworkStream flash;

		[Fact]
		public void FlashSession ()
		{
			string folder = Directory.CreateTempSubdirectory ().FullName;
			string device = folder + "/hidraw0";
			Process stub = Process.Start ("../../../../stubs/device", device);
			SpinWait.SpinUntil (() => File.Exists (device), 5000);
			Environment.SetEnvironmentVariable ("DEVICE_FOLDER", folder);
			// The relative log folder read at the end then resolves inside the temporary folder.
			Directory.SetCurrentDirectory (folder);
			ModuleManager.Start ();
			try {
				flash = new TcpClient ("127.0.0.1", 59050) { ReceiveTimeout = 5000 }.GetStream ();
				// With zero skips the first message is taken even though it is a device list.
				Assert.Equal ("<device-list><device>" + device + "</device></device-list>", receive (0));
				Assert.Equal (new CDPOutgoingPacket ().ToXML (), ask ("<policy-file-request/>"));
				Assert.Equal (new FailOutgoingPacket (0).ToXML (), ask ("<unknown/>"));
				Assert.Equal (new FailOutgoingPacket (0).ToXML (), ask ("not xml"));
				Assert.Equal (new SucceedOutgoingPacket (1).ToXML (), ask ("<open><index>1</index><device>" + device + "</device></open>"));
				Assert.Equal (new SucceedOutgoingPacket (2).ToXML (), ask ("<send><index>2</index><arg>0102</arg></send>"));
				// The expected arg is 32 hex digits, or 16 bytes: the sent 0102 followed by 14
				// zero bytes.
				Assert.Equal ("<recv><arg>0102" + new string ('0', 30) + "</arg></recv>", receive ());
				Assert.Equal (new SucceedOutgoingPacket (3).ToXML (), ask ("<close><index>3</index></close>"));
				// This send fails because the device was closed just before.
				Assert.Equal (new FailOutgoingPacket (4).ToXML (), ask ("<send><index>4</index><arg>01</arg></send>"));
				Assert.Equal (new FailOutgoingPacket (5).ToXML (), ask ("<open><index>5</index><device>/none</device></open>"));
			} finally {
				ModuleManager.Stop ();
				stub.Kill ();
			}
			Assert.Matches ("Error\t.*<unknown/>", File.ReadAllText (Directory.GetFiles ("log")[0]));
		}

		[Fact]
		public void RecvTrimsToSeventeenBytes ()
		{
			string first = new string ('1', 34);
			Assert.Equal ("<recv><arg>" + first + "</arg></recv>", new RecvOutgoingPacket (new (Convert.FromHexString (first + "22"))).ToXML ());
		}

		private static string receive (int skips = 5)
		{
			string message = "";
			int b;
			while ((b = flash.ReadByte ()) > 0)
				message += (char) b;
			// Skips up to that many device lists recursively. The default of 5 allows for lists
			// arriving once a second while waiting for a reply.
			return skips > 0 && message.StartsWith ("<device-list>") ? receive (skips - 1) : message;
		}

		private static string ask (string request)
		{
			flash.Write (Encoding.UTF8.GetBytes (request + "\0"));
			return receive ();
		}
	}
}

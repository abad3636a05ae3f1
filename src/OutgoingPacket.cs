/*
 * Builds the XML replies that are sent as Flash packets. Each subclass sets Tag and Args in its
 * constructor. ToXML then wraps each argument in an element named by its key, all inside one
 * element named by Tag. The policy packet overrides ToXML with a fixed string instead.
 */
using System;
using System.Collections.Generic;

namespace DriverLayer
{
	internal abstract class OutgoingPacket : FlashPacket
	{

		public OutgoingPacket ()
			: base ()
		{

		}

		public virtual string ToXML ()
		{
			// Throws when Tag is unset. For example, tag succeed with index 3 gives
			// <succeed><index>3</index></succeed>.
			if (Tag == null || Tag == "")
				throw (new Exception ());
			string xml = "<" + Tag + ">";
			if (Args != null && Args.Count > 0) {
				foreach (KeyValuePair<string, string> arg in Args)
					xml += "<" + arg.Key + ">" + arg.Value + "</" + arg.Key + ">";
			}
			xml += "</" + Tag + ">";
			return xml;
		}

	}

	internal class CDPOutgoingPacket : OutgoingPacket
	{

		public CDPOutgoingPacket ()
			: base ()
		{
			Tag = "cross-domain-policy";
		}

		public override string ToXML ()
		{
			// Ignores Tag and Args and returns a fixed policy that allows any domain on port
			// 59050.
			return "<cross-domain-policy><allow-access-from domain=\"*\" to-ports=\"" + 59050 + "\"/></cross-domain-policy>";
		}
	}

	internal class SucceedOutgoingPacket : OutgoingPacket
	{
		public SucceedOutgoingPacket (int _index)
			: base ()
		{
			Tag = "succeed";
			Args = new List<KeyValuePair<string, string>> ();
			Args.Add (new KeyValuePair<string, string> ("index", _index.ToString ()));
		}
	}

	internal class FailOutgoingPacket : OutgoingPacket
	{
		public FailOutgoingPacket (int _index)
			: base ()
		{
			Tag = "fail";
			Args = new List<KeyValuePair<string, string>> ();
			Args.Add (new KeyValuePair<string, string> ("index", _index.ToString ()));
			// This one-argument form reports error number 0.
			Args.Add (new KeyValuePair<string, string> ("error_no", "0"));
		}

		public FailOutgoingPacket (int _index, int _errorno)
			: base ()
		{
			Tag = "fail";
			Args = new List<KeyValuePair<string, string>> ();
			Args.Add (new KeyValuePair<string, string> ("index", _index.ToString ()));
			Args.Add (new KeyValuePair<string, string> ("error_no", _errorno.ToString ()));
		}
	}

	internal class DeviceListOutgoingPacket : OutgoingPacket
	{

		public DeviceListOutgoingPacket ()
			: base ()
		{
			Tag = "device-list";
			Args = new List<KeyValuePair<string, string>> ();
		}

		public void AddDevice (string _identifier)
		{
			Args.Add (new KeyValuePair<string, string> ("device", _identifier));
		}
	}

	internal class RecvOutgoingPacket : OutgoingPacket
	{

		public RecvOutgoingPacket (List<byte> _data)
			: base ()
		{
			Tag = "recv";
			Args = new List<KeyValuePair<string, string>> ();
			// Pads with zeros or truncates to exactly 17 bytes, so arg is always 34 hex digits,
			// and the caller's list is changed in place. For example, bytes 0x0A and 0xFF give
			// 0AFF followed by 30 zero digits.
			while (_data.Count < 17) {
				_data.Add (0);
			}
			if (_data.Count > 17) {
				_data.RemoveRange (17, _data.Count - 17);
			}
			string arg = "";
			foreach (byte b in _data) {
				arg += b.ToString ("X2");
			}
			Args.Add (new KeyValuePair<string, string> ("arg", arg));
		}

	}

}

/*
 * Base type for a packet: a tag plus string key-value arguments kept in list order.
 */
using System.Collections.Generic;

namespace DriverLayer
{
	internal abstract class FlashPacket
	{
		public string Tag;

		public List<KeyValuePair<string, string>> Args;
	}
}

/*
 * The part of PacketReader that needs the localization table: a message the server sends as a
 * localization index with its arguments (the layout LocalizedMessage describes), turned into text.
 */

namespace BELRIRA.Core.Network.IO
{
	internal sealed partial class PacketReader
	{
		internal string ReadLocalizedMessage()
		{
			int message = Read7BitInt();
			string[] args = new string[Read7BitInt()];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = ReadAsciiPrefix();
			}
			return Localized.Get(new LocalizedMessage(message, args));
		}
	}
}

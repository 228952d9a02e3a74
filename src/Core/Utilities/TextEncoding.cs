/*
 * The one text encoding the client uses to turn strings into bytes and back: UTF-8, which keeps
 * ASCII (four-character codes, markup) one byte a character and carries accented text as written.
 */
using System.Text;

namespace BELRIRA.Core.Utilities
{
	internal static class TextEncoding
	{
		internal static byte[] GetBytes(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		internal static string GetString(byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes);
		}
	}
}

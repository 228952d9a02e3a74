/*
 * Writes an int as a 7-bit encoded integer: seven bits a byte, lowest group first, the high bit
 * set on every byte but the last. IReader.Read7BitInt reads it back (Deflate's chunk prefixes).
 */
using System.IO;

namespace BELRIRA.Core.Extensions
{
	internal static class StreamEx
	{
		internal static void Write7BitInteger(this MemoryStream stream, int value)
		{
			uint u = (uint)value;
			while (u >= 0x80)
			{
				stream.WriteByte((byte)(u | 0x80));
				u >>= 7;
			}
			stream.WriteByte((byte)u);
		}
	}
}

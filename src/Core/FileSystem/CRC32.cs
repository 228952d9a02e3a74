/*
 * Standard CRC-32 (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final xor
 * 0xFFFFFFFF), the checksum "123456789" gives 0xCBF43926 under. ComputeChecksum runs over the bytes
 * first to last; ComputeChecksumReverse runs the same CRC over them last to first. Manifests and
 * the server's agreement request carry both values for one file, so a file must match both. A
 * string is hashed as its UTF-8 text, not opened as a path: texture keys hash a name that may only
 * exist inside a pack, and achievement ids hash an API name. Null counts as no bytes (CRC 0), so
 * the agreement check can test for a missing file after hashing it.
 */
using System.Text;

namespace BELRIRA.Core.FileSystem
{
	internal static class CRC32
	{
		private static readonly uint[] _Table = CreateTable();

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		internal static uint ComputeChecksum(string text)
		{
			return ComputeChecksum(Encoding.UTF8.GetBytes(text));
		}

		internal static uint ComputeChecksum(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < (data?.Length ?? 0); i++)
			{
				crc = _Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return ~crc;
		}

		internal static uint ComputeChecksumReverse(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = (data?.Length ?? 0) - 1; i >= 0; i--)
			{
				crc = _Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return ~crc;
		}
	}
}

/*
 * Reads the body of one received packet. NetworkClient cuts each packet out of the stream by the
 * framing written in its header comment (and inflates it first when it came compressed), then hands
 * the body bytes here; the packet's constructor reads its fields in the order the server wrote them
 * with the typed reads of BinaryFileReader, the same encoding SendPacket's writer produces: numbers
 * little-endian, 7-bit ints seven bits a byte with the high bit meaning more follows, ASCII strings
 * after a 7-bit length. Index is how far into the body the reads have come and Length is the body's
 * size, so a body made of a run of records is read while Index < Length.
 */
using System.IO;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.Network.IO
{
	internal sealed partial class PacketReader : BinaryFileReader
	{
		internal PacketReader(byte[] body)
			: base(new MemoryStream(body, false))
		{
		}

		/// <summary>
		/// Offset of the next byte to read in the packet body.
		/// </summary>
		internal long Index => Position;
	}
}

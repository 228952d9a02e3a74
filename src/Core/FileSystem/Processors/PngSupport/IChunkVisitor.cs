/*
 * Visitor contract called per PNG chunk with the stream, image header, chunk header, data and CRC
 * bytes.
 */
using System.IO;

namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public interface IChunkVisitor
	{
		void Visit(Stream stream, ImageHeader header, ChunkHeader chunkHeader, byte[] data, byte[] crc);
	}
}

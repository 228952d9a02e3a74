/*
 * The header of one PNG chunk: where it starts in the file, the length of its data and its
 * four-letter type (IHDR, PLTE, tRNS, IDAT, IEND...).
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public class ChunkHeader
	{
		public readonly long Position;
		public readonly int Length;
		public readonly string Name;

		public ChunkHeader(long position, int length, string name)
		{
			Position = position;
			Length = length;
			Name = name;
		}
	}
}

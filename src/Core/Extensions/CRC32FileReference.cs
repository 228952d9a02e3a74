/*
 * A file named in the resource manifest with its two expected checksums: CRC32 over the bytes
 * forwards and over them backwards, which InitSupport compares with the local file's.
 */
namespace BELRIRA.Core.Extensions
{
	internal class CRC32FileReference
	{
		internal string Filename { get; }

		internal uint CRC32 { get; }

		internal uint CRC32Backwards { get; }

		internal CRC32FileReference(string filename, uint crc32, uint crc32Backwards)
		{
			Filename = filename;
			CRC32 = crc32;
			CRC32Backwards = crc32Backwards;
		}
	}
}

/*
 * PNG compression method; 0 (deflate) is the only value the format defines.
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public enum ECompressionMethod : byte
	{
		DeflateWithSlidingWindow = 0
	}
}

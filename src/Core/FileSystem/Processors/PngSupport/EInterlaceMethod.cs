/*
 * PNG interlace method byte: 0 for none, 1 for Adam7 interlacing.
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public enum EInterlaceMethod : byte
	{
		None = 0,
		Adam7 = 1
	}
}

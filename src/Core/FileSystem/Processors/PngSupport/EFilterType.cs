/*
 * PNG per-scanline filter types in standard order, from None = 0 to Paeth = 4.
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	internal enum EFilterType
	{
		None,
		Sub,
		Up,
		Average,
		Paeth
	}
}

/*
 * The fields of a PNG's IHDR chunk, read from its 13 data bytes (big-endian width and height,
 * then one byte each for the rest).
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public class ImageHeader
	{
		public readonly int Width;
		public readonly int Height;
		public readonly byte BitDepth;
		public readonly EColorType ColorType;
		public readonly ECompressionMethod CompressionMethod;
		public readonly EFilterMethod FilterMethod;
		public readonly EInterlaceMethod InterlaceMethod;

		public ImageHeader(byte[] data)
		{
			Width = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
			Height = data[4] << 24 | data[5] << 16 | data[6] << 8 | data[7];
			BitDepth = data[8];
			ColorType = (EColorType)data[9];
			CompressionMethod = (ECompressionMethod)data[10];
			FilterMethod = (EFilterMethod)data[11];
			InterlaceMethod = (EInterlaceMethod)data[12];
		}
	}
}

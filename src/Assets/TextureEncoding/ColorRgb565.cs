/*
 * A DXT1 endpoint colour: 5 bits red (high), 6 bits green, 5 bits blue (low) in one ushort, the
 * layout a DXT1 block stores. ToRGB888 widens it to an opaque packed pixel (red in the low byte),
 * repeating the top bits into the low ones so 31 and 63 become 255.
 */
namespace BELRIRA.Assets.TextureEncoding
{
	internal readonly struct ColorRgb565
	{
		internal readonly ushort Value;

		internal ColorRgb565(int r5, int g6, int b5)
		{
			Value = (ushort)((r5 << 11) | (g6 << 5) | b5);
		}

		internal int R5 => Value >> 11;

		internal int G6 => (Value >> 5) & 0x3F;

		internal int B5 => Value & 0x1F;

		internal uint ToRGB888()
		{
			uint r = (uint)((R5 << 3) | (R5 >> 2));
			uint g = (uint)((G6 << 2) | (G6 >> 4));
			uint b = (uint)((B5 << 3) | (B5 >> 2));
			return 0xFF000000 | (b << 16) | (g << 8) | r;
		}
	}
}

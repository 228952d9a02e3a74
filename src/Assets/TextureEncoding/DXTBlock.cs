/*
 * One DXT1 (BC1) block of 4x4 pixels as it is stored: color0 and color1 as little-endian 565
 * ushorts, then 32 bits of 2-bit palette indices, pixel 0 (top left) in the lowest two bits and
 * each row of four in one byte.
 */
namespace BELRIRA.Assets.TextureEncoding
{
	internal class DXTBlock
	{
		private readonly ColorRgb565 _Color0;
		private readonly ColorRgb565 _Color1;
		private uint _Indices;

		internal DXTBlock(ColorRgb565 color0, ColorRgb565 color1)
		{
			_Color0 = color0;
			_Color1 = color1;
		}

		/// <summary>
		/// Sets the palette index (0 to 3) of pixel i (0 to 15, row by row).
		/// </summary>
		internal int this[int i]
		{
			set => _Indices = (_Indices & ~(3u << (i * 2))) | ((uint)(value & 3) << (i * 2));
		}

		internal byte[] AsByteArray()
		{
			return new byte[]
			{
				(byte)_Color0.Value, (byte)(_Color0.Value >> 8),
				(byte)_Color1.Value, (byte)(_Color1.Value >> 8),
				(byte)_Indices, (byte)(_Indices >> 8), (byte)(_Indices >> 16), (byte)(_Indices >> 24),
			};
		}
	}
}

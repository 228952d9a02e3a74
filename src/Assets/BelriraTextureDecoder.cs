/*
 * Decodes a texture blob with an 8-byte header into 32-bit pixels, first channel in the lowest
 * byte. The pixels come either from a palette-indexed run-length stream or from opcodes modelled
 * on the QOI image format. Decode checks the leading format byte and DecodeQoi does the work,
 * writing into one static buffer that ResizeDestBuffer only ever grows. Because that buffer and
 * _Palette are shared, each call overwrites the previous result, and the returned array can be
 * longer than width × height.
 */
using System;

namespace BELRIRA.Assets
{
	internal class BelriraTextureDecoder
	{
		private static uint[] _DestBuffer = null;
		/// <summary>
		/// Holds the palette in indexed mode; in QOI mode its first 64 entries serve as the
		/// recently-seen colour table.
		/// </summary>
		private static readonly uint[] _Palette = new uint[256];

		internal static uint[] Decode(byte[] data, out int width, out int height)
		{
			if (data[0] == 1)
			{
				return DecodeQoi(data, out width, out height);
			}

			throw new Exception($"BelriraTextureDecoder: unknown texture index {data[0]}.");
		}

		private static uint[] DecodeQoi(byte[] data, out int width, out int height)
		{
			// Header: 8 bytes
			// bytes 0-3 = flags: byte 0 = format, bit 8 = black and white, bit 9 = palette
			// bytes 4-5 = width
			// bytes 6-7 = height

			int header = data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24);
			width = data[4] + (data[5] << 8);
			height = data[6] + (data[7] << 8);

			if (width > 2048 || height > 2048)
			{
				throw new Exception($"BelriraTexture: max image size is 2048x2048.");
			}

			// No need to clear the DestBuffer, it is fully assigned inside the for loops.
			ResizeDestBuffer(width * height);

			int index = 8;
			bool hasPalette = (header & (1 << 8)) != 0;
			bool isColor = (header & (1 << 9)) != 0;

			if (hasPalette)
			{
				throw new Exception("BelriraTextureDecoder: no support for black and white textures.");
			}


			// Cleared per image so palette slot 0 and unfilled QOI hash slots read as 0.
			Array.Clear(_Palette, 0, _Palette.Length);
			if (isColor)
			{
				// A size byte of 0 means 256 entries; entries 1 to size-1 follow as three bytes
				// each, with alpha forced to 0xff.
				int paletteSize = data[index++];

				unchecked
				{
					if (paletteSize == 0)
					{
						paletteSize = 256;
					}
				}

				for (int i = 1; i < paletteSize; i++) // index 0 is always 0000
				{
					_Palette[i] = 0xff000000
						+ data[index++]
						+ ((uint)data[index++] << 8)
						+ ((uint)data[index++] << 16);
				}
			}

			if (isColor)
			{
				int previousColor = 0;

				unchecked
				{
					for (int i = 0; i < width * height; i++)
					{
						int d = data[index++];
						// 255 precedes a 7-bit varint repeat count of the last palette colour;
						// 0xF0 to 0xFE repeat it (low nibble + 1) times, e.g. 0xF3 gives 4 pixels.
						// The i-- undoes the extra step before the for loop increments.
						if (d == 255)
						{
							int count = Read7BitInt(data, ref index);
							while (count > 0)
							{
								_DestBuffer[i++] = _Palette[previousColor];
								count--;
							}
							i--;
						}
						else if ((d & 0xf0) == 0xf0)
						{
							int count = (d & 0xf) + 1;
							while (count > 0)
							{
								_DestBuffer[i++] = _Palette[previousColor];
								count--;
							}
							i--;
						}
						else
						{
							// Any other byte is itself a palette index and becomes the colour for
							// later runs.
							previousColor = d;
							_DestBuffer[i] = _Palette[previousColor];
						}
					}
				}
			}
			else
			{
				uint prevCol = 0;
				byte col0;
				byte col1;
				byte col2;
				byte col3;

				unchecked
				{
					for (int i = 0; i < width * height; i++)
					{
						byte v = data[index++];
						if (v == 255) // QOI_OP_RGBA
						{
							col0 = data[index++];
							col1 = data[index++];
							col2 = data[index++];
							col3 = data[index++];
							prevCol = (uint)(col0 + (col1 << 8) + (col2 << 16) + (col3 << 24));
							_DestBuffer[i] = prevCol;
							// Each new colour is stored at its hash (c0*3 + c1*5 + c2*7 + c3*11) %
							// 64 so QOI_OP_INDEX can refer to it later.
							_Palette[(col0 * 3 + col1 * 5 + col2 * 7 + col3 * 11) % 64] = prevCol;
						}
						else if (v == 254) // QOI_OP_RGB
						{
							col0 = data[index++];
							col1 = data[index++];
							col2 = data[index++];
							col3 = (byte)(prevCol >> 24);
							prevCol = (uint)(col0 + (col1 << 8) + (col2 << 16) + (col3 << 24));
							_DestBuffer[i] = prevCol;
							_Palette[(col0 * 3 + col1 * 5 + col2 * 7 + col3 * 11) % 64] = prevCol;
						}
						else if (v == 253)
						{
							int count = Read7BitInt(data, ref index);
							while (count > 0)
							{
								_DestBuffer[i++] = prevCol;
								count--;
							}
							i--;
						}
						else // QOI_OP_INDEX/_DIFF/_LUMA/_RUN
						{
							int last2Bits = v & 0xC0; // 0b11000000
							if (last2Bits == 0) // QOI_OP_INDEX
							{
								prevCol = _Palette[(int)(v & 0x3f)];
								_DestBuffer[i] = prevCol;
							}
							else if (last2Bits == 0xC0) // QOI_OP_RUN
							{
								int count = (v & 0x3f) + 1;
								while (count > 0)
								{
									_DestBuffer[i++] = prevCol;
									count--;
								}
								i--;
							}
							else if (last2Bits == 0x40) // QOI_OP_DIFF
							{
								// Each 2-bit field is a channel delta biased by 2, so 0..3 means
								// -2..+1; the byte casts wrap around.
								col0 = (byte)(((v >> 4) & 0x03) - 2 + prevCol);
								col1 = (byte)(((v >> 2) & 0x03) - 2 + (prevCol >> 8));
								col2 = (byte)(((v >> 0) & 0x03) - 2 + (prevCol >> 16));
								col3 = (byte)(prevCol >> 24);
								prevCol = (uint)(col0 + (col1 << 8) + (col2 << 16) + (col3 << 24));
								_DestBuffer[i] = prevCol;
								_Palette[(col0 * 3 + col1 * 5 + col2 * 7 + col3 * 11) % 64] = prevCol;
							}
							else if (last2Bits == 0x80) // QOI_OP_LUMA
							{
								byte v2 = data[index++];

								// Green's delta is biased by 32; the red and blue nibbles store
								// their difference from that delta, biased by 8.
								int vg = (v & 0x3f) - 32;
								col0 = (byte)(vg - 8 + ((v2 >> 4) & 0x0f) + prevCol);
								col1 = (byte)(vg + (prevCol >> 8));
								col2 = (byte)(vg - 8 + ((v2 >> 0) & 0x0f) + (prevCol >> 16));
								col3 = (byte)(prevCol >> 24);
								prevCol = (uint)(col0 + (col1 << 8) + (col2 << 16) + (col3 << 24));
								_DestBuffer[i] = prevCol;
								_Palette[(col0 * 3 + col1 * 5 + col2 * 7 + col3 * 11) % 64] = prevCol;
							}
							else
							{
								throw new Exception();
							}
						}
					}
				}
			}

			return _DestBuffer;
		}

		/// <summary>
		/// Little-endian base-128: 7 bits per byte, high bit set means another byte follows, e.g.
		/// 0x85 0x01 gives 5 + 1·128 = 133.
		/// </summary>
		private static int Read7BitInt(byte[] data, ref int index)
		{
			int value = 0;
			int shift = 0;

			unchecked
			{
				while (true)
				{
					byte byteValue = data[index++];
					value += (byteValue & 0x7F) << shift;

					if ((byteValue & 0x80) != 0x80)
					{
						break;
					}

					shift += 7;
				}
			}

			return value;
		}

		private static void ResizeDestBuffer(int size)
		{
			if (_DestBuffer == null) // first init
			{
				_DestBuffer = new uint[size];
			}
			else if (_DestBuffer.Length < size)
			{
				unchecked
				{
					// Doubles from the current length until the request fits, e.g. length 100 and
					// request 300 give 400.
					int newSize = Math.Max(_DestBuffer.Length, 1);

					for (; newSize < size; newSize *= 2)
					{
					}

					_DestBuffer = new uint[newSize];
				}
			}
		}
	}
}

/*
 * Decodes a PNG held in memory. Open walks the chunks (handing each to the visitor, if one is
 * given), keeps the header, palette and transparency, and inflates the joined IDAT data with the
 * project's Deflate after the two-byte zlib header, then undoes each scanline's filter. Gray,
 * gray with alpha, truecolour, truecolour with alpha and palette images of every bit depth are
 * read; Adam7 interlacing is not. GetCanvas gives one uint per pixel, red in the low byte and
 * alpha in the high byte (XNA's Color order).
 */
using System;
using System.IO;
using System.Text;
using BELRIRA.Core.IO.Compression;

namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	internal class Png
	{
		private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		private ImageHeader _Header;
		private byte[] _Palette = Array.Empty<byte>();
		private byte[] _Transparency = Array.Empty<byte>();
		private byte[] _Scanlines;
		private int _Stride;
		private int _BitsPerPixel;

		internal int Width => _Header.Width;
		internal int Height => _Header.Height;

		/// <summary>
		/// Returns null when data does not start with the PNG signature.
		/// </summary>
		internal static Png Open(byte[] data, IChunkVisitor chunkVisitor)
		{
			if (data.Length < Signature.Length || !data.AsSpan(0, Signature.Length).SequenceEqual(Signature))
			{
				return null;
			}

			var png = new Png();
			var idat = new MemoryStream();
			using (var stream = new MemoryStream(data))
			{
				stream.Position = Signature.Length;
				while (stream.Position + 12 <= stream.Length)
				{
					long position = stream.Position;
					var lengthAndType = new byte[8];
					stream.ReadExactly(lengthAndType);
					int length = lengthAndType[0] << 24 | lengthAndType[1] << 16 | lengthAndType[2] << 8 | lengthAndType[3];
					var chunkHeader = new ChunkHeader(position, length, Encoding.ASCII.GetString(lengthAndType, 4, 4));
					var chunkData = new byte[length];
					stream.ReadExactly(chunkData);
					var crc = new byte[4];
					stream.ReadExactly(crc);

					switch (chunkHeader.Name)
					{
						case "IHDR": png._Header = new ImageHeader(chunkData); break;
						case "PLTE": png._Palette = chunkData; break;
						case "tRNS": png._Transparency = chunkData; break;
						case "IDAT": idat.Write(chunkData); break;
					}

					chunkVisitor?.Visit(stream, png._Header, chunkHeader, chunkData, crc);
					if (chunkHeader.Name == "IEND")
					{
						break;
					}
				}
			}

			var header = png._Header;
			if (header == null || header.InterlaceMethod != EInterlaceMethod.None)
			{
				throw new Exception("Png: missing header or interlaced image.");
			}

			int channels = header.ColorType switch
			{
				EColorType.ColorUsed => 3,
				EColorType.ColorUsed | EColorType.AlphaChannelUsed => 4,
				EColorType.AlphaChannelUsed => 2,
				_ => 1
			};
			png._BitsPerPixel = channels * header.BitDepth;
			png._Stride = (header.Width * png._BitsPerPixel + 7) / 8;
			png._Scanlines = new byte[header.Height * (png._Stride + 1)];
			var compressed = idat.ToArray();
			Deflate.Decompress(compressed.AsSpan(2).ToArray(), png._Scanlines.Length, png._Scanlines);
			png.Unfilter();
			return png;
		}

		private void Unfilter()
		{
			int bpp = Math.Max(1, _BitsPerPixel / 8);
			for (int y = 0; y < Height; y++)
			{
				int row = y * (_Stride + 1);
				var filter = (EFilterType)_Scanlines[row];
				for (int x = 0; x < _Stride; x++)
				{
					int i = row + 1 + x;
					int left = x >= bpp ? _Scanlines[i - bpp] : 0;
					int up = y > 0 ? _Scanlines[i - _Stride - 1] : 0;
					int upLeft = x >= bpp && y > 0 ? _Scanlines[i - _Stride - 1 - bpp] : 0;
					int add = filter switch
					{
						EFilterType.Sub => left,
						EFilterType.Up => up,
						EFilterType.Average => (left + up) / 2,
						EFilterType.Paeth => Paeth(left, up, upLeft),
						_ => 0
					};
					_Scanlines[i] = (byte)(_Scanlines[i] + add);
				}
			}
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		/// <summary>
		/// The sample number n of a scanline, scaled to eight bits (16-bit samples keep their high
		/// byte; palette indexes are not scaled).
		/// </summary>
		private int Sample(int row, int n, bool scale)
		{
			int depth = _Header.BitDepth;
			if (depth == 16)
			{
				return _Scanlines[row + 1 + n * 2];
			}
			if (depth == 8)
			{
				return _Scanlines[row + 1 + n];
			}

			int bit = n * depth;
			int value = (_Scanlines[row + 1 + bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
			return scale ? value * 255 / ((1 << depth) - 1) : value;
		}

		internal void GetCanvas(ref uint[] pixels)
		{
			var colorType = _Header.ColorType;
			for (int y = 0; y < Height; y++)
			{
				int row = y * (_Stride + 1);
				for (int x = 0; x < Width; x++)
				{
					int r, g, b, a = 255;
					if ((colorType & EColorType.PaletteUsed) != 0)
					{
						int index = Sample(row, x, false);
						r = _Palette[index * 3];
						g = _Palette[index * 3 + 1];
						b = _Palette[index * 3 + 2];
						a = index < _Transparency.Length ? _Transparency[index] : 255;
					}
					else if ((colorType & EColorType.ColorUsed) != 0)
					{
						int channels = (colorType & EColorType.AlphaChannelUsed) != 0 ? 4 : 3;
						r = Sample(row, x * channels, true);
						g = Sample(row, x * channels + 1, true);
						b = Sample(row, x * channels + 2, true);
						if (channels == 4)
						{
							a = Sample(row, x * channels + 3, true);
						}
					}
					else
					{
						int channels = (colorType & EColorType.AlphaChannelUsed) != 0 ? 2 : 1;
						r = g = b = Sample(row, x * channels, true);
						if (channels == 2)
						{
							a = Sample(row, x * channels + 1, true);
						}
					}
					pixels[y * Width + x] = (uint)(r | g << 8 | b << 16 | a << 24);
				}
			}
		}
	}
}

/*
 * Renders bytes as a hex dump: two header lines, then rows of 16 bytes, each with a four-digit hex
 * offset, the hex values and an ASCII column. The byte-array overloads wrap the array in a
 * MemoryStream, and the Stream overloads write into a StringBuilder. All of them end in the
 * StringBuilder overload, which reads forward from the stream's current position and leaves the
 * stream advanced.
 */
using System;
using System.IO;
using System.Text;

namespace BELRIRA.Core.Utilities
{
	public class StringUtility
	{
		/// <summary>
		/// Formats the buffer using the entire buffer length.
		/// </summary>
		/// <returns>The formatted buffer string.</returns>
		/// <param name="buffer">The buffer.</param>
		internal static string FormatBuffer(byte[] buffer)
		{
			// A null buffer gives an empty string, with not even the header lines.
			if (buffer == null)
			{
				return string.Empty;
			}

			return FormatBuffer(buffer, buffer.Length);
		}

		/// <summary>
		/// Formats the buffer using the specified length.
		/// </summary>
		/// <returns>The buffer.</returns>
		/// <param name="buffer">The buffer.</param>
		/// <param name="length">The desired number of bytes to read from
		/// the source buffer.</param>
		internal static string FormatBuffer(byte[] buffer, int length)
		{
			if (buffer == null)
			{
				return string.Empty;
			}

			StringBuilder builder = new();

			// A new MemoryStream starts at position 0, so the dump always begins at the first byte
			// of the array.
			MemoryStream input = new(buffer);

			FormatBuffer(builder, input, length);

			return builder.ToString();
		}

		/// <summary>
		/// Formats a buffer using the specified length.
		/// </summary>
		/// <returns>The buffer.</returns>
		/// <param name="input">Input.</param>
		/// <param name="length">Length.</param>
		internal static string FormatBuffer(Stream input, int length)
		{
			StringBuilder builder = new();

			FormatBuffer(builder, input, length);

			return builder.ToString();
		}

		/// <summary>
		/// Formats the stream contents to a StringBuilder.
		/// The StringBuilder is formatted in 16byte/row till
		/// the specified number of bytes has been copied. This is
		/// the command convention of programming use. I.E. a
		/// 10byte buffer would require length to equal 10. A leb128
		/// number with a length of 3 would require the length of
		/// 3. The method copies incrementally and does not place
		/// the stream index back at the starting position. If you
		/// want to build two packets, write the header and body in
		/// separate calls, or always seek to the head when the
		/// method returns.
		/// </summary>
		/// <param name="builder">StringBuilder to write to.</param>
		/// <param name="input">Stream to copy from.</param>
		/// <param name="length">The number of bytes to copy from the
		/// input stream.</param>
		internal static void FormatBuffer(StringBuilder builder, Stream input, int length)
		{
			// The requested length is capped at the bytes left from the stream's position. For
			// example, asking for 100 bytes from a 40-byte stream at position 0 dumps 40.
			length = (int)Math.Min((long)length, Math.Max(0L, input.Length - input.Position));

			builder.AppendLine("      0  1  2  3  4  5  6  7  8  9  A  B  C  D  E  F");
			builder.AppendLine("      -- -- -- -- -- -- -- -- -- -- -- -- -- -- -- --");

			int byteIndex = 0;

			// This counts only full rows. For length 40 it gives 2.
			int rows = length >> 4; // / 16

			// Clearing the bits of rows * 16 keeps the low four bits, which is length mod 16. For
			// 40 (binary 101000), rows << 4 is 32, and 40 & ~32 gives 8.
			int remainder = length & ~(rows << 4);

			for (int i = 0; i < rows; i++)
			{
				StringBuilder byteBlock = new(49); // 16 * 3 + 1

				StringBuilder asciiBlock = new(16);

				for (int j = 0; j < 16; j++)
				{
					int value = input.ReadByte();

					byteBlock.Append(value.ToString("X2"));
					byteBlock.Append(' ');

					// Only codes 32 to 127 show as themselves in the ASCII column, and every other
					// byte shows as '.'.
					if ((value >= 32) && (value < 128))
					{
						asciiBlock.Append((char)value);
					}
					else
					{
						asciiBlock.Append('.');
					}
				}

				// The offset counts bytes from the start of this dump, not from the stream's
				// position. It widens past four digits after 0xFFFF.
				builder.Append(byteIndex.ToString("X4"));
				builder.Append("  ");
				builder.Append(byteBlock);
				builder.Append("  ");
				builder.AppendLine(asciiBlock.ToString());

				// += 16
				byteIndex += 16;
			}

			// The last row holds the leftover bytes. It puts an extra space after the eighth byte
			// and three spaces after the offset, and pads the missing bytes with blanks so that
			// the row keeps its width.
			if (remainder != 0)
			{
				StringBuilder byteBlock = new(49);
				StringBuilder asciiBlock = new(remainder);

				for (int j = 0; j < 16; j++)
				{
					if (j < remainder)
					{
						int value = input.ReadByte();

						byteBlock.Append(value.ToString("X2"));

						if (j != 7)
						{
							byteBlock.Append(' ');
						}
						else
						{
							byteBlock.Append("  ");
						}

						if ((value >= 32) && (value < 128))
						{
							asciiBlock.Append((char)value);
						}
						else
						{
							asciiBlock.Append('.');
						}
					}
					else
					{
						// Each missing byte is padded with three spaces, the same width as "XX ".
						byteBlock.Append(' ');
						byteBlock.Append(' ');
						byteBlock.Append(' ');
					}
				}

				builder.Append(byteIndex.ToString("X4"));
				builder.Append("   ");
				builder.Append(byteBlock);
				builder.Append("  ");
				builder.AppendLine(asciiBlock.ToString());
			}
		}
	}
}

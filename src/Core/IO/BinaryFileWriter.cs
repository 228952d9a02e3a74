/*
 * Writes little-endian binary data to a stream through IWriter, the mirror of BinaryFileReader.
 * Position can be set, so a writer can reserve room, go back to fill it, and return to the end.
 * Dispose closes the stream; a MemoryStream still gives its bytes through ToArray afterwards.
 */
using System.IO;

namespace BELRIRA.Core.IO
{
	internal class BinaryFileWriter : IWriter
	{
		private readonly BinaryWriter _Writer;

		internal BinaryFileWriter(Stream stream)
		{
			_Writer = new BinaryWriter(stream);
		}

		public long Position
		{
			get => _Writer.BaseStream.Position;
			set => _Writer.BaseStream.Position = value;
		}

		public void Write(bool value) => _Writer.Write(value);
		public void Write(byte value) => _Writer.Write(value);
		public void Write(sbyte value) => _Writer.Write(value);
		public void Write(short value) => _Writer.Write(value);
		public void Write(ushort value) => _Writer.Write(value);
		public void Write(int value) => _Writer.Write(value);
		public void Write(uint value) => _Writer.Write(value);
		public void Write(long value) => _Writer.Write(value);
		public void Write(ulong value) => _Writer.Write(value);
		public void Write(float value) => _Writer.Write(value);
		public void Write(byte[] value) => _Writer.Write(value);

		/// <summary>
		/// Writes the first four characters of s as bytes, last one first when reverse is set.
		/// </summary>
		public void WriteFourBytes(string s, bool reverse = false)
		{
			for (int i = 0; i < 4; i++)
				_Writer.Write((byte)s[reverse ? 3 - i : i]);
		}

		public void Write7BitInt(int value) => _Writer.Write7BitEncodedInt(value);

		/// <summary>
		/// A 7-bit length, then the low eight bits of each character; null is written as empty.
		/// </summary>
		public void WriteAsciiPrefix(string value)
		{
			value ??= string.Empty;
			Write7BitInt(value.Length);
			foreach (char ch in value)
				_Writer.Write((byte)ch);
		}

		public void Dispose()
		{
			_Writer.Dispose();
		}
	}
}

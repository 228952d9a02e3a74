/*
 * Reads little-endian binary data from a stream or a file through IReader. A 7-bit int is read
 * seven bits at a time, low bits first, while the top bit of a byte is set (the form that
 * BinaryFileWriter.Write7BitInt writes), and an ascii-prefixed string is such a length followed by
 * one byte per character. Dispose closes the stream.
 */
using System.IO;

namespace BELRIRA.Core.IO
{
	internal class BinaryFileReader : IReader
	{
		private readonly BinaryReader _Reader;

		internal Stream Stream => _Reader.BaseStream;

		internal BinaryFileReader(Stream stream)
		{
			_Reader = new BinaryReader(stream);
		}

		internal BinaryFileReader(string path)
			: this(File.OpenRead(path))
		{
		}

		public long Position
		{
			get => _Reader.BaseStream.Position;
			set => _Reader.BaseStream.Position = value;
		}

		public long Length => _Reader.BaseStream.Length;

		public long Seek(long offset, SeekOrigin origin) => _Reader.BaseStream.Seek(offset, origin);

		public long ReadLong() => _Reader.ReadInt64();
		public int ReadInt() => _Reader.ReadInt32();
		public short ReadShort() => _Reader.ReadInt16();
		public byte ReadByte() => _Reader.ReadByte();
		public uint ReadUInt() => _Reader.ReadUInt32();
		public float ReadFloat() => _Reader.ReadSingle();
		public ushort ReadUShort() => _Reader.ReadUInt16();
		public sbyte ReadSByte() => _Reader.ReadSByte();
		public bool ReadBool() => _Reader.ReadBoolean();
		public int Read7BitInt() => _Reader.Read7BitEncodedInt();

		public string ReadAsciiPrefix()
		{
			var bytes = _Reader.ReadBytes(Read7BitInt());
			var chars = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
				chars[i] = (char)bytes[i];
			return new string(chars);
		}

		/// <summary>
		/// Reads four bytes and tells whether they are the four characters of s, in order.
		/// </summary>
		public bool ReadFourBytes(string s)
		{
			var bytes = _Reader.ReadBytes(4);
			for (int i = 0; i < 4; i++)
			{
				if (i >= bytes.Length || i >= s.Length || bytes[i] != (byte)s[i])
					return false;
			}
			return true;
		}

		public byte[] ReadBytes(int count) => _Reader.ReadBytes(count);

		public ushort[] ReadUShorts(int count)
		{
			var values = new ushort[count];
			for (int i = 0; i < count; i++)
				values[i] = _Reader.ReadUInt16();
			return values;
		}

		public short[] ReadShorts(int count)
		{
			var values = new short[count];
			for (int i = 0; i < count; i++)
				values[i] = _Reader.ReadInt16();
			return values;
		}

		public void Dispose()
		{
			_Reader.Dispose();
		}
	}
}

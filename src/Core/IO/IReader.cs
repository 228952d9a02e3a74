/*
 * Contract for reading binary data from a seekable source. Typed reads move Position, Seek and
 * Position set it directly, and Dispose releases the source.
 */
using System;
using BELRIRA.Core.Data;

namespace BELRIRA.Core.IO
{
	public interface IReader : IDisposable
	{
		long ReadLong();
		int ReadInt();
		short ReadShort();
		byte ReadByte();
		uint ReadUInt();
		float ReadFloat();
		ushort ReadUShort();
		sbyte ReadSByte();
		bool ReadBool();
		int Read7BitInt();
		string ReadAsciiPrefix();
		/// <summary>
		/// Takes an expected string and returns a bool, so it serves as a check rather than
		/// returning data.
		/// </summary>
		bool ReadFourBytes(string s);
		byte[] ReadBytes(int count);
		ushort[] ReadUShorts(int count);
		short[] ReadShorts(int count);
		long Position { get; set; }
		long Length { get; }
		long Seek(long offset, System.IO.SeekOrigin origin);
	}
}

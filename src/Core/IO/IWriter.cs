/*
 * Contract for writing binary data; it mirrors IReader so data written here can be read back with
 * the matching calls. ISerializable writes through it.
 */
using System;
using BELRIRA.Core.Data;

namespace BELRIRA.Core.IO
{
	public interface IWriter : IDisposable
	{
		void Write(bool value);
		void Write(byte value);
		void Write(sbyte value);
		void Write(short value);
		void Write(ushort value);
		void Write(int value);
		void Write(uint value);
		void Write(long value);
		void Write(ulong value);
		void Write(float value);
		/// <summary>
		/// reverse is optional and defaults to false.
		/// </summary>
		void WriteFourBytes(string s, bool reverse = false);
		void Write7BitInt(int value);
		void WriteAsciiPrefix(string value);
		long Position { get; }
		void Write(byte[] value);
	}
}

/*
 * Base of every packet the client sends. The constructor takes the packet's code (OpCodes); the
 * derived packet's constructor then writes its fields to _Stream in the order the server reads them.
 * Compile frames the body as NetworkClient's header comment describes: the body's length as a 32-bit
 * little-endian int, the code as a 16-bit little-endian int, then the body. Length is the body's size
 * so far and Name the packet's class name. The client never compresses what it sends; a code with
 * CompressedFlag set marks a body that a server compressed.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.Network.Packets
{
	public class SendPacket : ISendPacket
	{
		/// <summary>
		/// Size of the frame header that Compile puts before the body.
		/// </summary>
		internal const int HeaderSize = 6;

		/// <summary>
		/// Set in a frame's code when its body is compressed (see NetworkClient).
		/// </summary>
		internal const int CompressedFlag = 0x8000;

		private readonly int _Code;
		private readonly MemoryStream _Body = new MemoryStream();

		internal IWriter _Stream { get; }

		internal SendPacket(int code)
		{
			_Code = code;
			_Stream = new BinaryFileWriter(_Body);
		}

		public int Length => (int)_Body.Length;

		public string Name => GetType().Name;

		public byte[] Compile()
		{
			byte[] frame = new byte[HeaderSize + Length];
			BinaryPrimitives.WriteInt32LittleEndian(frame, Length);
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), (ushort)_Code);
			_Body.GetBuffer().AsSpan(0, Length).CopyTo(frame.AsSpan(HeaderSize));
			return frame;
		}
	}
}

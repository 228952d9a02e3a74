/*
 * One stored block of a pack: where its bytes start in the pack file, how many bytes are stored,
 * the size of the file they give back, and how they are stored (LPKBlockFlag). LPKWriter's header
 * comment gives the layout; the entry reads and writes itself in that order.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.LPKData
{
	internal class LPKBlockEntry
	{
		internal readonly uint Offset;
		internal readonly uint StoredSize;
		internal readonly uint Size;
		internal readonly LPKBlockFlag Flags;

		internal LPKBlockEntry(uint offset, uint storedSize, uint size, LPKBlockFlag flags)
		{
			Offset = offset;
			StoredSize = storedSize;
			Size = size;
			Flags = flags;
		}

		internal LPKBlockEntry(IReader reader)
			: this(reader.ReadUInt(), reader.ReadUInt(), reader.ReadUInt(), (LPKBlockFlag)reader.ReadUInt())
		{
		}

		/// <summary>
		/// Deflated when the stored size differs from the size (LPKWriter never keeps a deflated
		/// block that is as long as the data).
		/// </summary>
		internal bool IsCompressed => StoredSize != Size;

		/// <summary>
		/// XORs data in place with the Obfuscate0 key, a byte that depends only on the position;
		/// doing it twice gives the data back.
		/// </summary>
		internal static void Obfuscate(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] ^= (byte)(0xA7 + i * 31);
			}
		}

		internal void Write(IWriter writer)
		{
			writer.Write(Offset);
			writer.Write(StoredSize);
			writer.Write(Size);
			writer.Write((uint)Flags);
		}
	}
}

/*
 * One named file of a pack: its name, the CRC32 of the source file it was made from (so a later
 * build can tell the source is unchanged), and the index of the block that holds its bytes.
 * Several names may share one block. LPKWriter's header comment gives the layout.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.LPKData
{
	internal class LPKHashEntry
	{
		internal readonly string Name;
		internal readonly uint SourceHash;
		internal readonly int BlockIndex;

		internal LPKHashEntry(string name, uint sourceHash, int blockIndex)
		{
			Name = name;
			SourceHash = sourceHash;
			BlockIndex = blockIndex;
		}

		internal LPKHashEntry(IReader reader)
			: this(reader.ReadAsciiPrefix(), reader.ReadUInt(), reader.Read7BitInt())
		{
		}

		internal void Write(IWriter writer)
		{
			writer.WriteAsciiPrefix(Name);
			writer.Write(SourceHash);
			writer.Write7BitInt(BlockIndex);
		}
	}
}

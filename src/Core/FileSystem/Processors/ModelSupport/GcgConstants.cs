/*
 * The offset table that starts each section of a .gcg.csv package: an int count, then per entry
 * the CRC32 of its name and its uint offset from the section start. Every entry has the same size,
 * so ReserveOffsetTable can write a zeroed table of the right length first and WriteOffsetTable
 * can fill it in place once the offsets are known.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.Processors.ModelSupport
{
	internal static class GcgConstants
	{
		internal static void ReserveOffsetTable(BinaryFileWriter writer, int count)
		{
			writer.Write(count);
			for (int i = 0; i < count; i++)
			{
				writer.Write(0u);
				writer.Write(0u);
			}
		}

		internal static void WriteOffsetTable(BinaryFileWriter writer, IEnumerable<Tuple<string, uint>> namesOffsets)
		{
			var entries = new List<Tuple<string, uint>>(namesOffsets);
			writer.Write(entries.Count);
			foreach (var entry in entries)
			{
				writer.Write(CRC32.ComputeChecksum(entry.Item1));
				writer.Write(entry.Item2);
			}
		}
	}
}

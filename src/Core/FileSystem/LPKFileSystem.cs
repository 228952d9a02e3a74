/*
 * The client's read-only file system: the files of every pack (.lpk, the format in LPKWriter's
 * header comment) that Load finds. A path given to Load is a folder, whose packs are opened in
 * name order, or one pack file; a name found in a later pack replaces the earlier one. Packs stay
 * open until UnloadAll. Names are looked up ignoring case, with / and \ alike. A file that is not
 * there gives null. A block is read, its obfuscation undone, then inflated, whole or chunk by
 * chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELRIRA.Core.FileSystem.LPKData;
using BELRIRA.Core.IO;
using BELRIRA.Core.IO.Compression;

namespace BELRIRA.Core.FileSystem
{
	internal class LPKFileSystem
	{
		internal const string Identifier = "LPK1";
		internal const uint HeaderTableDeflated = 1;

		private sealed class Pack
		{
			internal BinaryFileReader Reader;
			internal LPKBlockEntry[] Blocks;
		}

		private readonly List<Pack> _Packs = new List<Pack>();
		private readonly Dictionary<string, (Pack Pack, LPKHashEntry Entry)> _Files = new Dictionary<string, (Pack, LPKHashEntry)>(StringComparer.OrdinalIgnoreCase);

		internal static LPKFileSystem Load(string[] paths)
		{
			var fileSystem = new LPKFileSystem();
			foreach (var path in paths)
			{
				var packFiles = Directory.Exists(path) ? Directory.GetFiles(path, "*.lpk").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Repeat(path, 1);
				foreach (var packFile in packFiles)
				{
					fileSystem.Open(packFile);
				}
			}
			return fileSystem;
		}

		private void Open(string packFile)
		{
			var pack = new Pack { Reader = new BinaryFileReader(File.OpenRead(packFile)) };
			var reader = pack.Reader;
			if (!reader.ReadFourBytes(Identifier))
			{
				reader.Dispose();
				throw new Exception($"LPKFileSystem: '{packFile}' is not a pack.");
			}

			uint headerFlags = reader.ReadUInt();
			reader.Position = reader.ReadUInt();
			var table = (headerFlags & HeaderTableDeflated) != 0
				? Deflate.ReadCompressedDataPrefixed(reader)
				: reader.ReadBytes((int)(reader.Length - reader.Position));

			using (var tableReader = new BinaryFileReader(new MemoryStream(table)))
			{
				pack.Blocks = new LPKBlockEntry[tableReader.Read7BitInt()];
				for (int i = 0; i < pack.Blocks.Length; i++)
				{
					pack.Blocks[i] = new LPKBlockEntry(tableReader);
				}

				int count = tableReader.Read7BitInt();
				for (int i = 0; i < count; i++)
				{
					var entry = new LPKHashEntry(tableReader);
					_Files[Normalize(entry.Name)] = (pack, entry);
				}
			}
			_Packs.Add(pack);
		}

		private static string Normalize(string path)
		{
			return path.Replace('\\', '/');
		}

		/// <summary>
		/// The stored names of every file, as they were written.
		/// </summary>
		internal IEnumerable<string> FileNames => _Files.Values.Select(f => f.Entry.Name);

		internal bool TryGetEntry(string path, out LPKHashEntry hash, out LPKBlockEntry block)
		{
			if (path != null && _Files.TryGetValue(Normalize(path), out var file))
			{
				hash = file.Entry;
				block = file.Pack.Blocks[file.Entry.BlockIndex];
				return true;
			}
			hash = null;
			block = null;
			return false;
		}

		/// <summary>
		/// The bytes of a file as they are stored in its pack (still obfuscated and deflated).
		/// </summary>
		internal byte[] GetStoredBytes(string path, out LPKBlockEntry block)
		{
			block = null;
			if (path == null || !_Files.TryGetValue(Normalize(path), out var file))
			{
				return null;
			}

			block = file.Pack.Blocks[file.Entry.BlockIndex];
			lock (file.Pack)
			{
				file.Pack.Reader.Position = block.Offset;
				return file.Pack.Reader.ReadBytes((int)block.StoredSize);
			}
		}

		internal byte[] GetFileBytes(string path)
		{
			var stored = GetStoredBytes(path, out var block);
			if (stored == null)
			{
				return null;
			}

			if ((block.Flags & LPKBlockFlag.Obfuscate0) != 0)
			{
				LPKBlockEntry.Obfuscate(stored);
			}

			if (!block.IsCompressed)
			{
				return stored;
			}

			var data = new byte[block.Size];
			if ((block.Flags & LPKBlockFlag.CompressedDeflateChunked) == 0)
			{
				Deflate.Decompress(stored, data.Length, data);
				return data;
			}

			using (var chunks = new BinaryFileReader(new MemoryStream(stored)))
			{
				Deflate.ReadChunks(chunks, data);
			}
			return data;
		}

		internal IReader GetFileReader(string filePath)
		{
			var bytes = GetFileBytes(filePath);
			return bytes == null ? null : new BinaryFileReader(new LPKStreamReadOnly(bytes));
		}

		internal string GetFileString(string path)
		{
			var bytes = GetFileBytes(path);
			if (bytes == null)
			{
				return null;
			}

			using (var reader = new StreamReader(new MemoryStream(bytes)))
			{
				return reader.ReadToEnd();
			}
		}

		internal string[] GetFileStringLines(string path, bool removeEmptyLinesFromArray)
		{
			var text = GetFileString(path);
			return text?.Replace("\r\n", "\n").Split(new[] { '\n', '\r' }, removeEmptyLinesFromArray ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}

		internal void UnloadAll()
		{
			foreach (var pack in _Packs)
			{
				lock (pack)
				{
					pack.Reader.Dispose();
				}
			}
			_Packs.Clear();
			_Files.Clear();
		}
	}
}

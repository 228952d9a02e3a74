/*
 * Writes a pack (.lpk) from folders of the input directory, and tells whether a pack already
 * built still matches its sources. This is the one description of the pack format; LPKFileSystem
 * reads it back. All numbers are little-endian; "7bit" is BinaryFileWriter.Write7BitInt, "ascii"
 * is WriteAsciiPrefix.
 *
 *   header   "LPK1"                  four bytes
 *            uint  header flags      bit 0: the table is deflated
 *            uint  table offset      from the start of the file
 *   blocks   the stored bytes of every block, one after another
 *   table    if deflated: 7bit size, 7bit deflated size, then the deflated bytes of:
 *            7bit  block count, then per block (LPKBlockEntry):
 *                  uint offset, uint stored size, uint size, uint LPKBlockFlag
 *            7bit  name count, then per name (LPKHashEntry):
 *                  ascii name, uint CRC32 of the source file, 7bit block index
 *
 * A name is the file's path below the input directory with / between folders, lowercased when
 * the build asks for it, with the manifest's xpath=FROM:TO replacing a leading FROM by TO. A
 * block is deflated (Core.IO.Compression.Deflate) when its stored size differs from its size:
 * as one deflate stream, or, with CompressedDeflateChunked, as Deflate's chunks (7bit size, 7bit
 * deflated size, deflated bytes, per chunk of up to 512 KiB). Every file is offered to the
 * processors with compression allowed (sounds and model lists take it away); deflating is then
 * kept only when Deflate recommends it (or always when forced, unless it comes out exactly as
 * long as the data, which would read as not deflated); blocks and tables under 64 bytes are stored
 * as they are. Chunks are used when the build allows them and the processor's decoder supports
 * them. With Obfuscate0 the stored bytes are XORed with a key byte that depends only on their
 * position. When hashes are condensed, names whose stored blocks are identical share one block.
 *
 * A build writes the pack in the intermediate folder and moves it over the built pack when done.
 * With a verification list, a file whose source CRC equals the one in the pack being replaced
 * keeps that pack's stored block instead of being processed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELRIRA.Core.FileSystem.LPKData;
using BELRIRA.Core.FileSystem.Processors;
using BELRIRA.Core.IO;
using BELRIRA.Core.IO.Compression;

namespace BELRIRA.Core.FileSystem.Building
{
    internal static class LPKWriter
    {
        private const int SmallestDeflated = 64;

        private static readonly AllProcessors Processors = new AllProcessors();

        internal static void CreatePackedFileSystem(LpkBuildDesc desc, IConsole console, string[] directories, string intermediateDirName, string buildPathName, List<string[]> optionReplacePath, LPKVerificationList verify)
        {
            var files = GetSourceFiles(desc, directories);
            var previous = verify != null && File.Exists(buildPathName) ? LPKFileSystem.Load(new[] { buildPathName }) : null;
            var baseOptions = EProcessingOptions.CompressionAllowed | EProcessingOptions.CompressionAlgorithmDeflate
                | (desc.DoChunkedCompression ? EProcessingOptions.CompressionChunked_AllowedGlobally : EProcessingOptions.None);

            Directory.CreateDirectory(intermediateDirName);
            var pathTemporary = Path.Combine(intermediateDirName, Path.GetFileName(buildPathName));
            try
            {
                using (var writer = new BinaryFileWriter(File.Create(pathTemporary)))
                {
                    writer.WriteFourBytes(LPKFileSystem.Identifier);
                    long headerFlagsPosition = writer.Position;
                    writer.Write(0u);
                    writer.Write(0u);

                    var blocks = new List<LPKBlockEntry>();
                    var names = new List<LPKHashEntry>();
                    var condensed = new Dictionary<(uint, int, uint, LPKBlockFlag), int>();

                    for (int index = 0; index < files.Count; index++)
                    {
                        var source = files[index];
                        var name = GetPackName(desc, source, optionReplacePath);
                        var result = ProcessFile(desc, source, name, index, baseOptions, previous, verify);
                        if (result == null)
                        {
                            continue;
                        }

                        byte[] stored;
                        uint size;
                        LPKBlockFlag flags;
                        uint sourceHash;
                        if (result.DidVerifyIntermediate)
                        {
                            stored = previous.GetStoredBytes(name, out _);
                            size = result.VerifiedBlock.Size;
                            flags = result.VerifiedBlock.Flags;
                            sourceHash = result.VerfiedHash.SourceHash;
                        }
                        else
                        {
                            stored = Store(result.Processed, out flags);
                            size = (uint)result.Processed.Data.Length;
                            sourceHash = CRC32.ComputeChecksum(result.Filedata);
                        }
                        result.ClearData();

                        var key = (CRC32.ComputeChecksum(stored), stored.Length, size, flags);
                        if (!desc.DoCondenseHashes || !condensed.TryGetValue(key, out int blockIndex))
                        {
                            blockIndex = blocks.Count;
                            condensed[key] = blockIndex;
                            blocks.Add(new LPKBlockEntry((uint)writer.Position, (uint)stored.Length, size, flags));
                            writer.Write(stored);
                        }
                        names.Add(new LPKHashEntry(name, sourceHash, blockIndex));
                    }

                    uint tableOffset = (uint)writer.Position;
                    byte[] table;
                    using (var tableStream = new MemoryStream())
                    {
                        using (var tableWriter = new BinaryFileWriter(tableStream))
                        {
                            tableWriter.Write7BitInt(blocks.Count);
                            blocks.ForEach(b => b.Write(tableWriter));
                            tableWriter.Write7BitInt(names.Count);
                            names.ForEach(n => n.Write(tableWriter));
                        }
                        table = tableStream.ToArray();
                    }

                    uint headerFlags = 0;
                    if (desc.DoCompressHeaders && table.Length >= SmallestDeflated)
                    {
                        headerFlags |= LPKFileSystem.HeaderTableDeflated;
                        Deflate.WriteCompressedDataPrefixed(writer, table, false);
                    }
                    else
                    {
                        writer.Write(table);
                    }

                    writer.Position = headerFlagsPosition;
                    writer.Write(headerFlags);
                    writer.Write(tableOffset);
                }
            }
            finally
            {
                previous?.UnloadAll();
            }

            File.Move(pathTemporary, buildPathName, true);
        }

        internal static bool VerifyPackedFileSystem(LpkBuildDesc desc, IConsole console, string[] directories, string buildPathName, List<string[]> optionReplacePath, LPKVerificationList verify)
        {
            if (!File.Exists(buildPathName))
            {
                return false;
            }

            var files = GetSourceFiles(desc, directories);
            var pack = LPKFileSystem.Load(new[] { buildPathName });
            try
            {
                if (pack.FileNames.Count() != files.Count)
                {
                    return false;
                }

                foreach (var source in files)
                {
                    if (!pack.TryGetEntry(GetPackName(desc, source, optionReplacePath), out var hash, out _)
                        || !verify.TryGetSourceHash(source, out uint sourceHash)
                        || sourceHash != hash.SourceHash)
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                pack.UnloadAll();
            }
        }

        /// <summary>
        /// The source files (paths below the input directory, with /) of the listed folders or
        /// files, in ordinal order, less those a processor excludes.
        /// </summary>
        internal static List<string> GetSourceFiles(LpkBuildDesc desc, string[] directories)
        {
            var files = new List<string>();
            foreach (var directory in directories)
            {
                var path = Path.Combine(desc.PathInputDirectory, directory);
                var found = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : File.Exists(path) ? new[] { path } : Array.Empty<string>();
                foreach (var file in found)
                {
                    var relative = Path.GetRelativePath(desc.PathInputDirectory, file).Replace('\\', '/');
                    if (!Processors.ExcludeThisFile(relative) && !files.Contains(relative))
                    {
                        files.Add(relative);
                    }
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        private static string GetPackName(LpkBuildDesc desc, string source, List<string[]> optionReplacePath)
        {
            var name = desc.DoFilenamesLowercase ? source.ToLowerInvariant() : source;
            foreach (var replace in optionReplacePath)
            {
                if (name.StartsWith(replace[0], StringComparison.Ordinal))
                {
                    return replace[1] + name.Substring(replace[0].Length);
                }
            }
            return name;
        }

        private static ProcessedResult ProcessFile(LpkBuildDesc desc, string source, string name, int index, EProcessingOptions baseOptions, LPKFileSystem previous, LPKVerificationList verify)
        {
            if (previous != null
                && previous.TryGetEntry(name, out var hash, out var block)
                && verify.TryGetSourceHash(source, out uint sourceHash)
                && sourceHash == hash.SourceHash)
            {
                return new ProcessedResult(name, index, hash, block);
            }

            var data = File.ReadAllBytes(Path.Combine(desc.PathInputDirectory, source));
            if (!Processors.TryProcess(source, desc.PathInputDirectory, data, baseOptions, out var processed))
            {
                return null;
            }
            return new ProcessedResult(name, data, index, processed);
        }

        private static byte[] Store(ProcessedFile processed, out LPKBlockFlag flags)
        {
            var options = processed.Options;
            var data = processed.Data;
            var stored = data;
            flags = LPKBlockFlag.None;

            bool chunk = (options & EProcessingOptions.CompressionChunked_AllowedGlobally) != 0
                && (options & EProcessingOptions.CompressionChunked_SupportedByThisDecoder) != 0;
            if (data.Length >= SmallestDeflated)
            {
                byte[] compressed = null;
                if ((options & EProcessingOptions.CompressionForced) != 0)
                {
                    Deflate.Compress(data, out compressed, chunk);
                }
                else if ((options & EProcessingOptions.CompressionAllowed) == 0 || !Deflate.ReccomendCompression(data, out compressed, chunk))
                {
                    compressed = null;
                }

                if (compressed != null && compressed.Length != data.Length)
                {
                    stored = compressed;
                    flags |= chunk ? LPKBlockFlag.CompressedDeflateChunked : LPKBlockFlag.None;
                }
            }

            if ((options & EProcessingOptions.ObfuscatedData) != 0 && (options & EProcessingOptions.ObfuscationNotAllowed) == 0)
            {
                stored = (byte[])stored.Clone();
                LPKBlockEntry.Obfuscate(stored);
                flags |= LPKBlockFlag.Obfuscate0;
            }
            return stored;
        }
    }
}

/*
 * Remembers every source file of the input directory (its path below it, with /), with its
 * length, last write time and CRC32, in verify.lpd of the intermediate folder. Update reads again
 * only the files whose length or time changed, so LPKWriter can compare a source's CRC with the
 * one stored in a pack without reading the file. The file is "LPKV", a 7-bit count, then per
 * file: ascii path, long length, long time (UTC ticks), uint CRC32.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.Building
{
    internal class LPKVerificationList
    {
        private const string Identifier = "LPKV";

        private readonly Dictionary<string, (long Length, long Ticks, uint Hash)> _Files = new Dictionary<string, (long, long, uint)>(StringComparer.Ordinal);

        internal int Count => _Files.Count;

        internal LPKVerificationList(string pathIntermediateVerificationFile)
        {
            if (!File.Exists(pathIntermediateVerificationFile))
            {
                return;
            }

            using (var reader = new BinaryFileReader(pathIntermediateVerificationFile))
            {
                if (!reader.ReadFourBytes(Identifier))
                {
                    return;
                }

                int count = reader.Read7BitInt();
                for (int i = 0; i < count; i++)
                {
                    _Files[reader.ReadAsciiPrefix()] = (reader.ReadLong(), reader.ReadLong(), reader.ReadUInt());
                }
            }
        }

        internal void Update(LpkBuildDesc desc, out bool changed)
        {
            changed = false;
            var found = new HashSet<string>(StringComparer.Ordinal);
            foreach (var file in Directory.GetFiles(desc.PathInputDirectory, "*", SearchOption.AllDirectories))
            {
                if (file.StartsWith(desc.PathIntermediateDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                    || file.StartsWith(desc.PathBuildDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    continue;
                }

                var relative = Path.GetRelativePath(desc.PathInputDirectory, file).Replace('\\', '/');
                var info = new FileInfo(file);
                found.Add(relative);
                if (_Files.TryGetValue(relative, out var known) && known.Length == info.Length && known.Ticks == info.LastWriteTimeUtc.Ticks)
                {
                    continue;
                }

                _Files[relative] = (info.Length, info.LastWriteTimeUtc.Ticks, CRC32.ComputeChecksum(File.ReadAllBytes(file)));
                changed = true;
            }

            foreach (var gone in new List<string>(_Files.Keys))
            {
                if (!found.Contains(gone))
                {
                    _Files.Remove(gone);
                    changed = true;
                }
            }
        }

        internal bool TryGetSourceHash(string relativePath, out uint hash)
        {
            hash = 0;
            if (!_Files.TryGetValue(relativePath, out var known))
            {
                return false;
            }
            hash = known.Hash;
            return true;
        }

        internal void Serialize(string pathIntermediateVerificationFile)
        {
            using (var writer = new BinaryFileWriter(File.Create(pathIntermediateVerificationFile)))
            {
                writer.WriteFourBytes(Identifier);
                writer.Write7BitInt(_Files.Count);
                foreach (var file in _Files)
                {
                    writer.WriteAsciiPrefix(file.Key);
                    writer.Write(file.Value.Length);
                    writer.Write(file.Value.Ticks);
                    writer.Write(file.Value.Hash);
                }
            }
        }
    }
}

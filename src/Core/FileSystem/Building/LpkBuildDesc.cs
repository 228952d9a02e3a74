/*
 * Describes one package build: the input directory and the option switches chosen at construction,
 * a fixed folder layout derived from that directory (Manifest.txt, an intermediate folder holding
 * the verification list, and a build folder), and a running list of the package files produced
 * during the build.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace BELRIRA.Core.FileSystem.Building
{
    internal class LpkBuildDesc
    {
        private const string VerifyListFileName = "verify.lpd";
        private const string IntermediateDirectory = ".int";
        private const string BuildDirectory = ".bld";

        /// <summary>
        /// Filled through AddBuiltFile as each pack is made and read back only through
        /// AllBuiltFiles.
        /// </summary>
        private readonly List<string> _BuiltFiles = new List<string>();

        internal readonly string PathInputDirectory;
        /// <summary>
        /// Example: input "assets" gives "assets/Manifest.txt"; the same pattern yields
        /// "assets/.int", "assets/.int/verify.lpd" and "assets/.bld".
        /// </summary>
        internal string PathManifestFile => Path.Combine(PathInputDirectory, "Manifest.txt");

        internal readonly bool DoChunkedCompression;
        internal readonly bool DoCompressHeaders;
        internal readonly bool DoCondenseHashes;

        internal readonly bool DoIntermediateBuild;
        internal string PathIntermediateDirectory => Path.Combine(PathInputDirectory, IntermediateDirectory);
        internal string PathIntermediateVerificationFile => Path.Combine(PathIntermediateDirectory, VerifyListFileName);

        internal readonly bool DoFilenamesLowercase;
        /// <summary>
        /// May be null when the caller passes no flags.
        /// </summary>
        internal readonly string[] Flags;

        internal string PathBuildDirectory => Path.Combine(PathInputDirectory, BuildDirectory);

        internal LpkBuildDesc(string inputDirectory,
            bool asIntermediate = true,
            bool asChunked = false,
            bool compressHeaders = true,
            bool condenseHashes = true,
            string[] flags = null,
            bool lowercase = true)
        {
            PathInputDirectory = inputDirectory;
            DoIntermediateBuild = asIntermediate;
            DoChunkedCompression = asChunked;
            DoCompressHeaders = compressHeaders;
            DoCondenseHashes = condenseHashes;
            DoFilenamesLowercase = lowercase;
            Flags = flags;
        }

        internal void AddBuiltFile(string filename)
        {
            _BuiltFiles.Add(filename);
        }

        /// <summary>
        /// Lazy: each recorded name is combined with the build folder only as the sequence is
        /// enumerated.
        /// </summary>
        internal IEnumerable<string> AllBuiltFiles()
        {
            foreach (var file in _BuiltFiles)
            {
                yield return Path.Combine(PathBuildDirectory, file);
            }
        }
    }
}

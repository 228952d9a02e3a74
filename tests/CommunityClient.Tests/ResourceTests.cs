/*
 * Builds LPK packs from files written into a temporary folder, using a manifest and
 * LoginTests.BuildPacks, then reads them back through LPKFileSystem. It also round-trips Deflate
 * directly and checks manifest CRC verification of local files. The static constructor prepares
 * SDL loading and Platform once for the class. Each test instance gets its own folder, which
 * Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BELRIRA;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Initialization;
using Xunit;

namespace CommunityClient.Tests
{
    public class ResourceTests : IDisposable
    {
        static ResourceTests()
        {
            // Platform.PlatformType asks SDL, whose library the entry point's resolver finds; a
            // test may run before any start, so SDL2 is found here when nothing else found it, and
            // Platform's paths are worked out as the entry point does before anything is logged
            // (Tracer writes to Platform.PathLocalLogs).
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
                name == "SDL2" ? NativeLibrary.Load(OperatingSystem.IsWindows() ? "SDL2.dll" : OperatingSystem.IsMacOS() ? "libSDL2-2.0.0.dylib" : "libSDL2-2.0.so.0", assembly, null) : IntPtr.Zero;
            // Platform.Initialize runs after the resolver is hooked, so SDL2 can be found when
            // Platform asks for it.
            Platform.Initialize();
        }

        /// <summary>
        /// One folder per test instance, so the packs of different tests never mix.
        /// </summary>
        private readonly string _Folder = Directory.CreateTempSubdirectory("res-tests").FullName;

        public void Dispose() => Directory.Delete(_Folder, true);

        private string Write(string name, byte[] data)
        {
            var path = Path.Combine(_Folder, name);
            // Names with subfolders such as data/sub/table.csv need their folders created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        private LPKFileSystem Build(string manifest)
        {
            // The manifest goes to the folder root, and the packs are built from that same folder.
            Write("Manifest.txt", System.Text.Encoding.ASCII.GetBytes(manifest));
            return LoginTests.BuildPacks(_Folder);
        }

        [Fact]
        public void PackBuiltByLpkBuilderReadsBackByteForByte()
        {
            var noise = new byte[70000];
            // The seeded Random gives the same 70000 bytes on every run, and such bytes hardly
            // compress.
            new Random(5).NextBytes(noise);
            var text = System.Text.Encoding.UTF8.GetBytes("i,string\n1,\n2,\n");
            Write("data/noise.bin", noise);
            Write("data/sub/table.csv", text);

            // Two packs take the same data folder. Only the client-only one is built, and the
            // server-flagged pack leaves no other.lpk in .bld.
            var files = Build("[pack data flag=clientonly]\ndata\n[/pack]\n[pack other flag=server]\ndata\n[/pack]\n");

            Assert.Equal(noise, files.GetFileBytes("data/noise.bin"));
            Assert.Equal(text, files.GetFileBytes("data/sub/table.csv"));
            Assert.False(File.Exists(Path.Combine(_Folder, ".bld", "other.lpk")));
            files.UnloadAll();
        }

        [Fact]
        public void CompressibleFileIsStoredDeflatedAndReadsBackWhole()
        {
            // 600000 bytes cycling through 0 to 12 compress well.
            var repeated = Enumerable.Range(0, 600000).Select(i => (byte)(i % 13)).ToArray();
            Write("data/repeated.dat", repeated);

            var files = Build("[pack data]\ndata\n[/pack]\n");

            Assert.True(files.TryGetEntry("data/repeated.dat", out _, out var block));
            // The stored size must be below a tenth of the real size, which shows the entry was
            // stored deflated.
            Assert.True(block.StoredSize < block.Size / 10);
            Assert.Equal(repeated, files.GetFileBytes("data/repeated.dat"));
            files.UnloadAll();

            var stream = new MemoryStream();
            // The prefixed Deflate form is written and read back directly, both with the flag set
            // true.
            BELRIRA.Core.IO.Compression.Deflate.WriteCompressedDataPrefixed(new BELRIRA.Core.IO.BinaryFileWriter(stream), repeated, true);
            stream.Position = 0;
            Assert.Equal(repeated, BELRIRA.Core.IO.Compression.Deflate.ReadCompressedDataPrefixed(new BELRIRA.Core.IO.BinaryFileReader(stream), true));
        }

        [Fact]
        public void FilesAreFoundByNameWhateverTheCaseAndSeparator()
        {
            Write("common/fonts/Default.txt", new byte[] { 65, 66 });

            var files = Build("[pack common]\ncommon\n[/pack]\n");

            // The lookup uses different letter case and backslashes from the written path and
            // still finds the file.
            Assert.Equal("AB", files.GetFileString("Common\\Fonts\\default.txt"));
            // A name with no entry gives null rather than throwing.
            Assert.Null(files.GetFileBytes("common/fonts/missing.txt"));
            files.UnloadAll();
        }

        [Fact]
        public void ManifestVerificationRefusesAFileWhoseCrcDiffers()
        {
            var pack = new byte[] { 1, 2, 3, 4, 5 };
            var local = Path.Combine(_Folder, "local");
            var packFile = Write("local/common.lpk", pack);
            var manifest = Write("manifest.csv", System.Text.Encoding.ASCII.GetBytes(
                $"filename,hasha,hashb\ncommon.lpk,{CRC32.ComputeChecksum(pack)},{CRC32.ComputeChecksumReverse(pack)}\n"));
            // Gives the verifier a patch server path for this run.
            Platform.PathPatchServer = "http://127.0.0.1:9/patch";

            // A file whose CRCs match passes, and it is kept.
            Assert.True(InitSupport.VerifyLocalFilesFromManifest(manifest, local, (msg, wait, log, isError, replace) => { }, null, false));
            Assert.True(File.Exists(packFile));

            File.WriteAllBytes(packFile, new byte[] { 1, 2, 3, 4, 6 });
            Assert.False(InitSupport.VerifyLocalFilesFromManifest(manifest, local, (msg, wait, log, isError, replace) => { }, null, false));
            // After one byte changes, the verification fails and the mismatched file is deleted.
            Assert.False(File.Exists(packFile));
        }
    }
}

/*
 * Stand-in for the game's patch web server (not the real one): a small HTTP server on
 * 127.0.0.1 that serves what the client's start-up asks for, made at start from the repository's
 * files. Run from the repository root, after building the client:
 *     dotnet run --project stubs/PatchServer [PORT]        (PORT 8780 unless given)
 * The client's settings.xml points its patch site here (patchSite="http://127.0.0.1:8780").
 *
 *   /patch/minimum-id.txt, /patch/build-id.txt   the client build's id (src/bin/Debug/net10.0)
 *   /patch/resources/manifest.csv                filename,hasha,hashb: each pack with its
 *                                                CRC32 and CRC32 of the reversed bytes
 *   /patch/resources/NAME.lpk                    the packs LpkBuilder makes of KitCommunityRes
 *                                                (flag clientonly)
 *   /patch/patch-win.lpk, /patch/patch-mac.lpk   a pack of the client build's files
 *   /news-for-client.php                         stubs/PatchServer/news.txt
 * /patch-dev/... serves the same files.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.FileSystem.Building;
using BELRIRA.Core.IO;

namespace BELRIRA.Stubs.PatchServer
{
    internal static class PatchServer
    {
        private sealed class ConsoleOutput : IConsole
        {
            public void Write(string value) => Console.Write(value);
            public void WriteLine(string value) => Console.WriteLine(value);
        }

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8780;
            var root = Directory.GetCurrentDirectory();
            var clientBuild = Path.Combine(root, "src", "bin", "Debug", "net10.0");
            var site = Path.Combine(Path.GetTempPath(), $"patchserver-{port}");
            var resources = Path.Combine(site, "resources");
            var console = new ConsoleOutput();

            var buildId = File.ReadAllText(Path.Combine(clientBuild, "build-id.txt")).Trim();
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(site).FullName, "build-id.txt"), buildId);
            File.WriteAllText(Path.Combine(site, "minimum-id.txt"), buildId);

            if (Directory.Exists(resources))
            {
                Directory.Delete(resources, true);
            }
            Directory.CreateDirectory(resources);
            var desc = new LpkBuildDesc(Path.Combine(root, "KitCommunityRes"), flags: new[] { "clientonly" });
            if (!LpkBuilder.DevOnly_BuildAndDeploy(desc, console, null))
            {
                return 1;
            }

            var manifest = new StringBuilder("filename,hasha,hashb\n");
            foreach (var pack in desc.AllBuiltFiles())
            {
                var data = File.ReadAllBytes(pack);
                File.WriteAllBytes(Path.Combine(resources, Path.GetFileName(pack)), data);
                manifest.Append($"{Path.GetFileName(pack)},{CRC32.ComputeChecksum(data)},{CRC32.ComputeChecksumReverse(data)}\n");
            }
            File.WriteAllText(Path.Combine(resources, "manifest.csv"), manifest.ToString());

            console.Write("    patch-win.lpk: ");
            var clientDesc = new LpkBuildDesc(clientBuild, asIntermediate: false, lowercase: false);
            LPKWriter.CreatePackedFileSystem(clientDesc, console, new[] { "." }, Path.Combine(site, ".int"), Path.Combine(site, "patch-win.lpk"), new(), null);
            File.Copy(Path.Combine(site, "patch-win.lpk"), Path.Combine(site, "patch-mac.lpk"), true);
            console.WriteLine("done.");

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            console.WriteLine($"Patch server on http://127.0.0.1:{port}/ serving {site}");
            while (true)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath;
                string file = null;
                if (path == "/news-for-client.php")
                {
                    file = Path.Combine(root, "stubs", "PatchServer", "news.txt");
                }
                else if (path.StartsWith("/patch/") || path.StartsWith("/patch-dev/"))
                {
                    file = Path.Combine(site, path.Substring(path.IndexOf('/', 1) + 1));
                }

                console.WriteLine($"{context.Request.HttpMethod} {path} {(File.Exists(file) ? 200 : 404)}");
                if (File.Exists(file))
                {
                    var bytes = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}

/*
 * The LpkBuild program: LpkBuild INPUT [-output=FOLDER] [-flag=FLAG ...]. It builds the packs
 * that INPUT's Manifest.txt lists (LpkBuilder, keeping packs whose flags are all given; -flag=*
 * keeps every pack) into INPUT/.bld, then copies the packs it built to FOLDER.
 * InitSupport.BuildLPKResourcesAndDeployLocally starts it this way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.Building
{
    internal static class LpkBuild
    {
        private sealed class ConsoleOutput : IConsole
        {
            public void Write(string value) => Console.Write(value);
            public void WriteLine(string value) => Console.WriteLine(value);
        }

        private static int Main(string[] args)
        {
            string input = ".", output = null;
            var flags = new List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith("-output=")) output = arg.Substring(8);
                else if (arg.StartsWith("-flag=")) flags.Add(arg.Substring(6));
                else input = arg;
            }

            var desc = new LpkBuildDesc(Path.GetFullPath(input), flags: flags.ToArray());
            if (!LpkBuilder.DevOnly_BuildAndDeploy(desc, new ConsoleOutput(), (msg, wait, log, isError) => Console.WriteLine(msg)))
            {
                return 1;
            }

            if (output != null)
            {
                Directory.CreateDirectory(output);
                foreach (var pack in desc.AllBuiltFiles())
                {
                    File.Copy(pack, Path.Combine(output, Path.GetFileName(pack)), true);
                }
            }
            return 0;
        }
    }
}

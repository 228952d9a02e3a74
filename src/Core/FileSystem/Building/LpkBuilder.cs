/*
 * Drives a package build from a manifest. DevOnly_BuildAndDeploy prepares the intermediate and
 * build folders, may refresh and resave a verification list, and then hands the manifest lines to
 * a parser that groups entries into pack blocks. Each closed block whose required flags are
 * present goes to MakePack, which keeps the existing package when verification passes or otherwise
 * rebuilds it, and then records the package path on the build description. Progress and timings go
 * to the console, and errors inside the build are printed and returned as false.
 * DevOnly_InvokeLPKBuild separately runs an external build program and waits for it to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BELRIRA.Core.FileSystem.Building
{
    internal class LpkBuilder
    {
        /// <summary>
        /// The calls here pass only the message argument, so the other parameters keep their
        /// defaults.
        /// </summary>
        internal delegate void ShowMessageDelegate(string msg, int wait = 0, bool log = false, bool isError = false);

        /// <summary>
        /// Runs the executable found four directory levels above the running location under
        /// Support/Binaries. The output path is passed as one quoted argument so spaces survive,
        /// and the call blocks until the process exits.
        /// </summary>
        internal static void DevOnly_InvokeLPKBuild(string pathOutput)
        {
            // invoke external build app to rebuild files
            var processInfo = new ProcessStartInfo(Path.Combine(Platform.PathRunning,
                "..", "..", "..", "..", "Support", "Binaries", "LpkBuild"),
                $"\"{pathOutput}\"");

            using (var process = Process.Start(processInfo))
            {
                process.WaitForExit();
            }
        }

        internal static bool DevOnly_BuildAndDeploy(LpkBuildDesc desc, Core.IO.IConsole console, ShowMessageDelegate showMessage)
        {
            showMessage?.Invoke($"LpkBuilder.BuildAndDeploy:\n    in: {desc.PathInputDirectory}");

            // Both folders are created before the manifest check, so they exist even when the
            // method then throws.
            Utilities.FileMethods.SafeCreateDirectory(desc.PathIntermediateDirectory);
            Utilities.FileMethods.SafeCreateDirectory(desc.PathBuildDirectory);

            // This check sits outside the try block, so a missing manifest reaches the caller as
            // an exception rather than a false result.
            if (!File.Exists(desc.PathManifestFile))
            {
                throw new Exception($"Could not find manifest file.");
            }

            try
            {
                // Stays null for non-intermediate builds, which makes MakePack skip verification
                // and rebuild every pack.
                LPKVerificationList verify = null;

                //< get a verification list if this is an intermediate build
                if (desc.DoIntermediateBuild)
                {
                    var stopWatch = Stopwatch.StartNew();
                    console.Write($"Loading verification file... ");
                    verify = new LPKVerificationList(desc.PathIntermediateVerificationFile);
                    if (verify.Count == 0)
                    {
                        console.Write("recreating... ");
                    }
                    else
                    {
                        console.Write("checking... ");
                    }

                    // The list is written back only when Update reports a change, so an unchanged
                    // tree needs no disk write.
                    verify.Update(desc, out bool changed);
                    if (changed)
                    {
                        console.Write("resaving... ");
                        verify.Serialize(desc.PathIntermediateVerificationFile);
                    }

                    stopWatch.Stop();
                    // Elapsed milliseconds are divided by 1000 and shown with three decimals; for
                    // example, 1234 ms prints "1.234 seconds".
                    console.WriteLine($"Done ({stopWatch.ElapsedMilliseconds / 1000.0f:0.000 seconds}).");
                }

                //< process manifests
                ProcessManifestFiles(desc, console, File.ReadAllLines(desc.PathManifestFile), verify);
                return true;
            }
            catch (Exception e)
            {
                // Any failure while verifying or building ends the whole build, but packs already
                // made stay recorded on desc.
                console.Write(e.Message);
                console.WriteLine(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Parses the manifest as a small state machine. Blank lines and lines starting with '#'
        /// are skipped, "[pack name options]" opens a block, each following line is one entry, and
        /// "[/pack]" closes the block and triggers its build. A nested header, a stray close, an
        /// entry outside a block or a block left open at the end all throw.
        /// </summary>
        private static void ProcessManifestFiles(LpkBuildDesc desc, Core.IO.IConsole console, string[] manifest, LPKVerificationList verify)
        {
            string packName = string.Empty;
            var flags = new List<string>();
            var files = new List<string>();
            var options = new List<string[]>();
            bool isInPack = false;

            int row = 0;
            while (row < manifest.Length)
            {
                string line = manifest[row++].Trim();
                if (string.IsNullOrWhiteSpace(line) || line[0] == '#')
                    continue;

                // Checked even inside a block, so an entry line that starts with "[pack" and ends
                // with "]" is treated as a nested header and throws.
                bool isPackStart = line.StartsWith("[pack") && line.EndsWith("]");
                bool isPackEnd = line == "[/pack]";

                if (isInPack)
                {
                    if (isPackStart)
                    {
                        throw new Exception($"Error: {line}\n    Can't start new pack file in an existing pack file.");
                    }
                    else
                    {
                        if (isPackEnd)
                        {
                            // A block whose flags are not all supplied is dropped after its
                            // message is printed; its lists are cleared by the next header.
                            if (!MatchFlags(packName, desc.Flags, flags.ToArray(), console))
                            {
                                isInPack = false;
                                continue;
                            }

                            MakePack(desc, console, packName, files, options, verify);
                            isInPack = false;
                        }
                        else
                        {
                            // Lower-casing applies to entry lines and options but not to the pack
                            // name.
                            files.Add((desc.DoFilenamesLowercase) ? line.ToLowerInvariant() : line);
                        }
                    }
                    continue;
                }

                if (isPackStart)
                {
                    // The three lists are reused across blocks, so clearing them here keeps the
                    // entries of one pack out of the next.
                    options.Clear();
                    files.Clear();
                    flags.Clear();

                    isInPack = true;
                    // Strips the brackets and splits on single spaces. Token 0 is "pack" and token
                    // 1 is the name, so "[pack ui flag=dev xpath=a:b]" gives name "ui", flag "dev"
                    // and option ["a","b"]. A header with no name throws an index error, and
                    // doubled spaces produce empty tokens that fail as unrecognized options.
                    var tokens = line.Substring(1, line.Length - 2).Split(' ');
                    packName = tokens[1];

                    for (int i = 2; i < tokens.Length; i++)
                    {
                        var item = tokens[i];
                        // Only an xpath value that contains a colon counts, so "xpath=ab" falls
                        // through to the unrecognized-option error. Substring(6) drops "xpath=",
                        // and extra colons give more than two parts.
                        if (item.ToLowerInvariant().StartsWith("xpath=") && item.IndexOf(':') != -1)
                        {
                            item = (desc.DoFilenamesLowercase) ? item.ToLowerInvariant() : item;
                            options.Add(item.Substring(6).Split(':'));
                        }
                        else if (item.ToLowerInvariant().StartsWith("flag="))
                        {
                            item = (desc.DoFilenamesLowercase) ? item.ToLowerInvariant() : item;
                            var flag = item.Substring(5);
                            flags.Add(flag);
                        }
                        else
                        {
                            throw new Exception($"Error: {line}\n    Unrecognized option.");
                        }
                    }
                    continue;
                }

                if (isPackEnd)
                {
                    throw new Exception($"Error: {line}\n    Can't end pack file unless in an existing pack file.");
                }

                throw new Exception($"Error: {line}\n    Can't include directories outside of pack file.");
            }

            if (isInPack)
            {
                throw new Exception($"Error: No closing [/pack] line.");
            }
        }

        /// <summary>
        /// Times one pack. When a verification list exists and the packer confirms that the
        /// existing package matches, nothing is rebuilt; otherwise the package is recreated through
        /// the intermediate folder named after the pack. Either way the path is added to desc, so
        /// verified packs are listed too.
        /// </summary>
        private static void MakePack(LpkBuildDesc desc, Core.IO.IConsole console, string packName, List<string> directoriesToPack, List<string[]> optionReplacePath, LPKVerificationList verify)
        {
            var stopWatch = Stopwatch.StartNew();

            // A separator is appended when missing, e.g. ".int/ui/"; a null name falls back to the
            // intermediate root.
            var intermediateDirName = Utilities.FileMethods.AppendDirectorySeparatorIfNecessary(Path.Combine(desc.PathIntermediateDirectory, packName ?? ""));
            var buildPathName = Path.Combine(desc.PathBuildDirectory, $"{packName}.lpk");

            console.Write($"    {packName}.lpk: ");
            if (verify != null && LPKWriter.VerifyPackedFileSystem(desc, console, directoriesToPack.ToArray(), buildPathName, optionReplacePath, verify))
            {
                stopWatch.Stop();
                console.WriteLine($"Verified ({stopWatch.ElapsedMilliseconds / 1000.0f:0.000 seconds}).");
            }
            else
            {
                console.Write($"Building...");
                LPKWriter.CreatePackedFileSystem(desc, console, directoriesToPack.ToArray(), intermediateDirName, buildPathName, optionReplacePath, verify);
                stopWatch.Stop();
                console.WriteLine($"done ({stopWatch.ElapsedMilliseconds / 1000.0f:0.000 seconds}).");
            }

            desc.AddBuiltFile(buildPathName);
        }

        /// <summary>
        /// A "*" among the provided flags accepts every pack, and null provided flags count as
        /// none. A pack that needs no flags always matches; otherwise the first missing flag is
        /// reported and ends the check.
        /// </summary>
        private static bool MatchFlags(string packName, string[] flagsProvided, string[] flagsNeeded, Core.IO.IConsole console)
        {
            flagsProvided = flagsProvided ?? Array.Empty<string>();
            if (flagsProvided.Contains("*"))
                return true;

            // every needed flag must be provided
            foreach (var flagNeeded in flagsNeeded)
            {
                if (!flagsProvided.Contains(flagNeeded))
                {
                    console.WriteLine(string.Format("    {0}.lpk: Skipped (missing flag '{1}').", packName, flagNeeded));
                    return false;
                }
            }

            // all matched
            return true;
        }
    }
}

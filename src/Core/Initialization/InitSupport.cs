/*
 * Supports startup and patching: logging platform paths and build IDs, running an external LPK
 * build tool, and checking a local resource folder against a CSV manifest. Files whose forward and
 * reverse CRC32 do not both match are downloaded again from the patch server, and files the
 * manifest does not list are deleted. Directory deletes are retried, Windows file locks are waited
 * out, and the running client folder can be moved aside. All paths and IDs come from the static
 * Platform class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Core.Utilities;


namespace BELRIRA.Core.Initialization
{
	internal static class InitSupport
	{
		#region Delegates

		internal delegate void ShowMessageDelegate(string msg, int wait = 0, bool log = false, bool isError = false, bool replaceLast = false);

		#endregion

		#region initialization

		internal static void Initialize()
		{
			// Runs before the Tracer lines below, which print Platform.BuildIDRunning and
			// BuildIDLocal.
			Platform.ResetBuildIDs();

			Tracer.Debug("InitSupport.Initialize()");
			Tracer.Debug($"Platform is: {Platform.PlatformType}".Indent());
			Tracer.Debug(("Running in:  " + Platform.PathRunning).Indent());
			Tracer.Debug(("PathExeDir:  " + Platform.PathLocalExe).Indent());
			Tracer.Debug(("FilenameExe: " + Platform.FilenameExecutable).Indent());
			Tracer.Debug($"Running ID:  {Platform.BuildIDRunning}".Indent());
			Tracer.Debug($"Local ID:    {Platform.BuildIDLocal}".Indent());
			Tracer.Debug(string.Empty);
		}

		internal static void BuildLPKResourcesAndDeployLocally(string pathInput, string pathOutput, bool clearOutputBeforeBuild, params string[] flags)
		{
			if (clearOutputBeforeBuild)
			{
				DeleteRecursively(pathOutput, null);
			}

			Directory.CreateDirectory(pathOutput);

			// The tool sits four folders above the running folder, under
			// KitCommon/Support/Binaries/LpkBuild, joined with the platform separator.
			string pathExe = Path.Combine(Platform.PathRunning, ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "KitCommon" + Path.DirectorySeparatorChar + "Support" + Path.DirectorySeparatorChar + "Binaries" + Path.DirectorySeparatorChar + "LpkBuild");
			StringBuilder str = new StringBuilder();
			// Flags "a" and "b" give "in" -output="out" -flag=a -flag=b; only the two paths are
			// quoted.
			str.Append($"\"{pathInput}\" -output=\"{pathOutput}\"");
			foreach (string flag in flags)
			{
				str.Append($" -flag={flag}");
			}

			// Blocks until the tool exits; its exit code is not read.
			using (var process = Process.Start(pathExe, str.ToString()))
			{
				process.WaitForExit();
			}
		}

		/// <summary>
		/// Stops with false at the first bad path or failed download, leaving later rows unchecked
		/// and skipping the stray-file cleanup; true only after that cleanup.
		/// </summary>
		internal static bool VerifyLocalFilesFromManifest(string pathManifestFile, string pathToVerify, ShowMessageDelegate showMessage, Action<string> onProgressChange, bool forceDownloadAll)
		{
			// The manifest itself and "verify.lpd" are listed first so the cleanup below keeps
			// them.
			List<string> expectedFiles = new List<string>();
			expectedFiles.Add(Path.GetFileName(pathManifestFile));
			expectedFiles.Add(Path.GetFileName("verify.lpd"));

			using (CsvReaderEx c = CsvReaderEx.Open(pathManifestFile))
			{
				// Runs LineCount times and every branch that continues calls Advance, so each pass
				// reads the next row; rows with an empty filename are skipped.
				for (int i = 0; i < c.LineCount; i++)
				{
					string filename = c.GetString("filename");
					if (string.IsNullOrEmpty(filename))
					{
						c.Advance();
						continue;
					}

					uint crcA = c.GetUInt("hasha");
					uint crcB = c.GetUInt("hashb");
					CRC32FileReference verify = new CRC32FileReference(filename, crcA, crcB);
					string pathFile = Path.Combine(pathToVerify, verify.Filename);

					// Rejects manifest names that resolve outside pathToVerify, for example
					// through "..".
					if (!IsPathInsideFolder(pathToVerify, pathFile))
					{
						showMessage("ERR_MF_P: Invalid resource path in manifest.", 0, false, true);
						return false;
					}

					// With forceDownloadAll the hash check is skipped and every listed file is
					// downloaded again.
					if (forceDownloadAll || !InitSupport.VerifyLocalFile(pathToVerify, verify, out uint localHash))
					{
						showMessage($"{verify.Filename}...");

						// The old copy is deleted before the download writes to the same path.
						if (File.Exists(pathFile))
						{
							File.Delete(pathFile);
						}

						string urlRemote = Platform.PathPatchServer + "/resources/" + verify.Filename;
						if (!DownloadUtility.TryDownloadFile(urlRemote, pathFile, 10, onProgressChange))
						{
							showMessage("ERR_DL_R: Unable to download resource file.", 0, false, true);
							return false;
						}
					}

					expectedFiles.Add(filename);
					c.Advance();
				}
			}

			// Files are matched by name only, using the case-sensitive List.Contains.
			foreach (string pathFile in FileMethods.SafeGetFilePathsInPath(pathToVerify, "*.*"))
			{
				string filename = Path.GetFileName(pathFile);
				if (!expectedFiles.Contains(filename))
				{
					File.Delete(pathFile);
					Thread.Sleep(10);
				}
			}

			return true;
		}

		private static bool IsPathInsideFolder(string pathFolder, string pathFile)
		{
			// An empty folder means the current directory; the added trailing separator keeps
			// "res" from matching "res2/x".
			string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(pathFolder) ? "." : pathFolder);
			if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullFolder += Path.DirectorySeparatorChar;
			}

			string fullFile = Path.GetFullPath(pathFile);
			// Compares case-insensitively only on Windows.
			StringComparison comparison = Platform.PlatformType == Platform.WINDOWS ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return fullFile.StartsWith(fullFolder, comparison);
		}

		private static bool VerifyLocalFile(string pathLocal, CRC32FileReference fileRef, out uint crc32local)
		{
			string pathFile = Path.Combine(pathLocal, fileRef.Filename);
			if (!File.Exists(pathFile))
			{
				crc32local = 0;
				return false;
			}

			byte[] data = File.ReadAllBytes(pathFile);
			// crc32local gets the forward hash even on a mismatch, and 0 when the file is missing.
			uint hash = crc32local = CRC32.ComputeChecksum(data);
			uint backwardshash = CRC32.ComputeChecksumReverse(data);

			if ((hash != fileRef.CRC32) || (backwardshash != fileRef.CRC32Backwards))
			{
				return false;
			}

			return true;
		}

		internal static bool TryGetRemotePatchBuildID(string url, out long remoteBuildID)
		{
			remoteBuildID = 0;
			bool success = false;

			Tracer.Debug("Reading remote build id from " + url + "...");
			// Both the download and the parse must succeed; a failed TryParse sets remoteBuildID
			// to 0.
			if (DownloadUtility.TryDownloadString(url, true, out string result) && long.TryParse(result, out remoteBuildID))
			{
				Tracer.Debug($"Success! Remote Build ID = {remoteBuildID}");
				success = true;
			}

			if (success)
			{
				return true;
			}

			Tracer.Debug("Failed!");
			return false;
		}

		internal static bool DeleteRecursively(string path, ShowMessageDelegate showMessage)
		{
			if (showMessage != null)
			{
				showMessage($"Deleting {path}...", 50);
			}

			// Tries up to 10 times with a 50 ms pause after each IOException; a missing directory
			// counts as deleted, and other exceptions propagate.
			for (int i = 1; i <= 10; ++i)
			{
				try
				{
					Directory.Delete(path, true);
					return true;
				}
				catch (DirectoryNotFoundException)
				{
					return true;
				}
				catch (IOException)
				{
					Tracer.Warn($"ModePatch.DeleteRecursivelyWithMagicDust: System.IOException, applying magic dust #{i}.");
					Thread.Sleep(50);
				}
			}

			if (showMessage != null)
			{
				showMessage("Failed to delete.", 50);
			}
			return false;
		}

		internal static void WaitForFileUnlocked(string pathFile, ShowMessageDelegate showMessage)
		{
			// Only Windows is polled; on other platforms this returns at once.
			if (Platform.PlatformType != Platform.WINDOWS)
			{
				return;
			}

			// Shows "Waiting for file to close.", then ".", then replaces the last message with
			// ever longer dot strings, so the third pass shows "..". Polls every 100 ms with no
			// timeout, and showMessage must not be null.
			int dots = 0;
			while (FileMethods.IsFileLocked(new FileInfo(pathFile)))
			{
				if (dots == 0)
				{
					showMessage("Waiting for file to close.");
				}
				else if (dots == 1)
				{
					showMessage(".");
				}
				else
				{
					showMessage(new string('.', dots), 0, false, false, true);
				}

				dots++;

				Thread.Sleep(100);
			}
		}

		internal static void MoveRunningExeToSecondaryLocation(ShowMessageDelegate showMessage)
		{
			Tracer.Debug($"ModePatch.MoveRunningExeToSecondaryLocation: {Platform.PathLocalClientApp} to {Platform.PathLocalTemporaryOld}");
			Tracer.Debug($"APPBASE={AppDomain.CurrentDomain.GetData("APPBASE")}");

			// Clears the old temporary folder first so the move target is free, then APPBASE is
			// pointed at the moved folder.
			DeleteRecursively(Platform.PathLocalTemporaryOld, showMessage);

			FileMethods.MoveDirectory(Platform.PathLocalClientApp, Platform.PathLocalTemporaryOld);

			AppDomain.CurrentDomain.SetData("APPBASE", Platform.PathLocalTemporaryOld);
		}
		#endregion
	}
}

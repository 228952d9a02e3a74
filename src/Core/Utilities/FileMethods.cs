/*
 * File and folder helpers for the patcher and the pack builder. Copying replaces files that exist
 * at the destination and creates the folders it needs; a folder move falls back to copy and
 * delete when source and destination lie on different volumes. The "safe" forms do nothing, or
 * return no paths, where the folder is already there or is missing.
 */
using System.Collections.Generic;
using System.IO;

namespace BELRIRA.Core.Utilities
{
	internal static class FileMethods
	{
		internal static string AppendDirectorySeparatorIfNecessary(string path)
		{
			if (path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith(Path.AltDirectorySeparatorChar))
			{
				return path;
			}
			return path + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Copies every file under pathSource into pathDestination, keeping the folder layout and
		/// overwriting files of the same name.
		/// </summary>
		internal static void CopyAndReplace(string pathSource, string pathDestination)
		{
			Directory.CreateDirectory(pathDestination);
			foreach (string pathFile in Directory.GetFiles(pathSource))
			{
				File.Copy(pathFile, Path.Combine(pathDestination, Path.GetFileName(pathFile)), true);
			}
			foreach (string pathDirectory in Directory.GetDirectories(pathSource))
			{
				CopyAndReplace(pathDirectory, Path.Combine(pathDestination, Path.GetFileName(pathDirectory)));
			}
		}

		/// <summary>
		/// True while another process holds the file open so that it can't be opened exclusively.
		/// A missing file is not locked.
		/// </summary>
		internal static bool IsFileLocked(FileInfo file)
		{
			if (!file.Exists)
			{
				return false;
			}
			try
			{
				using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
					return false;
				}
			}
			catch (IOException)
			{
				return true;
			}
		}

		internal static void MoveDirectory(string pathSource, string pathDestination)
		{
			try
			{
				Directory.Move(pathSource, pathDestination);
			}
			catch (IOException) when (Directory.Exists(pathSource) && !Directory.Exists(pathDestination))
			{
				CopyAndReplace(pathSource, pathDestination);
				Directory.Delete(pathSource, true);
			}
		}

		internal static void SafeCreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		internal static IEnumerable<string> SafeGetFilePathsInPath(string path, string searchPattern)
		{
			if (!Directory.Exists(path))
			{
				return new string[0];
			}
			return Directory.GetFiles(path, searchPattern);
		}
	}
}

/*
 * One pack file opened on its own, as the client's patch file is: Explode writes every file it
 * holds below a folder, and CloseFile releases the pack. The reading is LPKFileSystem's.
 */
using System.IO;
using BELRIRA.Core.FileSystem;

namespace BELRIRA.Legacy.Assets.Loading
{
	internal class LPKSingle
	{
		private readonly LPKFileSystem _Pack;

		internal LPKSingle(string pathPackFile)
		{
			_Pack = LPKFileSystem.Load(new[] { pathPackFile });
		}

		/// <summary>
		/// Writes each file to pathOutput plus its stored name (only its file name when flatten is
		/// set), making folders as needed; an existing file is replaced only when overwrite is set.
		/// </summary>
		internal void Explode(string pathOutput, bool overwrite, bool flatten)
		{
			foreach (var name in _Pack.FileNames)
			{
				var relative = name.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
				var pathFile = Path.Combine(pathOutput, flatten ? Path.GetFileName(relative) : relative);
				if (!overwrite && File.Exists(pathFile))
				{
					continue;
				}

				Directory.CreateDirectory(Path.GetDirectoryName(pathFile));
				File.WriteAllBytes(pathFile, _Pack.GetFileBytes(name));
			}
		}

		internal void CloseFile()
		{
			_Pack.UnloadAll();
		}
	}
}

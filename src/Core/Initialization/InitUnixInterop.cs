using System.Runtime.InteropServices;


namespace BELRIRA.Core.Initialization
{
	internal class InitUnixInterop
	{
		#region Unix Interop

		private const int S_IRUSR = 256;	// user: read
		private const int S_IWUSR = 128;	// user: write
		private const int S_IXUSR = 64;		// user: execute
		private const int S_IRGRP = 32;		// group: read
		private const int S_IWGRP = 16;		// group: write
		private const int S_IXGRP = 8;		// group: execute
		private const int S_IROTH = 4;		// other: read
		private const int S_IWOTH = 2;		// other: write
		private const int S_IXOTH = 1;		// other: execute

		[DllImport("libc", SetLastError = true)]
		private static extern int chmod(string pathname, int mode);

		internal static int MakeExecutable(string pathFile)
		{
			return chmod(pathFile, (((((S_IRUSR | S_IWUSR) | S_IXUSR) | S_IRGRP) | S_IXGRP) | S_IROTH) | S_IXOTH);
		}

		#endregion
	}
}

/*
 * Access to the files inside one packed file at FilesystemPath. Contents can be read as raw bytes,
 * uint arrays, a reader or a read-only stream, or written through a writer. CloseFile ends access.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem
{
	internal interface ILPK
	{
		string FilesystemPath { get; }

		void CloseFile();
		byte[] GetFileBytes(string path);
		uint[] GetFileUints(string path);
		IReader GetFileReader(string path);
		IWriter GetFileWriter(string path);
		LPKStreamReadOnly GetFileStream(string path);
	}
}

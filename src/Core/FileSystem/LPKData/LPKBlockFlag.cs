using System;

namespace BELRIRA.Core.FileSystem.LPKData
{
	/// <summary>
	/// Block compression & obfuscation settings 
	/// Determines if blocks are obfuscated & what compression algorithm is used
	/// </summary>
	[Flags]
	public enum LPKBlockFlag : uint
	{
		None = 0,

		Obfuscate0 = 1 << 0,

		CompressedDeflateChunked = 1 << 1
	}
}

/*
 * A read-only stream over the bytes of one file taken out of a pack: it can be read and sought,
 * and any write throws.
 */
using System.IO;

namespace BELRIRA.Core.FileSystem
{
	internal class LPKStreamReadOnly : MemoryStream
	{
		internal LPKStreamReadOnly(byte[] data)
			: base(data, false)
		{
		}
	}
}

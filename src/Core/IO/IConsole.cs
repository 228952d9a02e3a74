/*
 * Minimal text console contract: write text with or without a line ending.
 */
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.IO
{
	internal interface IConsole
	{
		void Write(string value);
		void WriteLine(string value);
	}
}

/*
 * Writes a line to the console in a colour, then restores the colour the console had.
 */
using System;

namespace BELRIRA.Core.Extensions
{
	internal static class KernelEx
	{
		internal static void WriteLine(string text, ConsoleColor color)
		{
			ConsoleColor previous = Console.ForegroundColor;
			Console.ForegroundColor = color;
			Console.WriteLine(text);
			Console.ForegroundColor = previous;
		}
	}
}

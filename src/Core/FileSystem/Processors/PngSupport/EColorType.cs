/*
 * PNG colour type bits. Their sums give the header values, e.g. ColorUsed | AlphaChannelUsed = 6
 * for truecolour with alpha.
 */
using System;

namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	[Flags]
	public enum EColorType : byte
	{
		None = 0,
		PaletteUsed = 1,
		ColorUsed = 2,
		AlphaChannelUsed = 4
	}
}

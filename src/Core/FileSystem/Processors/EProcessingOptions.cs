/*
 * Bit flags that steer how file data is processed, kept in related pairs.
 * CompressionAlgorithmDeflate sits at bit 12, so bits 6 to 11 are unassigned.
 */
using System;

namespace BELRIRA.Core.FileSystem.Processors
{
	[Flags]
	internal enum EProcessingOptions
	{
		None = 0,

		CompressionForced = 1 << 0,
		CompressionAllowed = 1 << 1,

		ObfuscatedData = 1 << 2,
		ObfuscationNotAllowed = 1 << 3,

		CompressionChunked_AllowedGlobally = 1 << 4,
		CompressionChunked_SupportedByThisDecoder = 1 << 5,
		CompressionAlgorithmDeflate = 1 << 12,

	}
}

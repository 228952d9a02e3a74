/*
 * IRandomImpl over the operating system's cryptographic generator (RandomNumberGenerator), which
 * is thread-safe, so no lock is needed. Like SystemRandoms, Next(max) may return max itself, but for
 * int.MaxValue, one past which no int reaches (TopMenu draws its ids below it).
 * NextDouble takes 53 random bits, giving a double from 0.0 up to but not including 1.0.
 */
using System;
using System.Security.Cryptography;

namespace BELRIRA.Core.Utilities
{
	public sealed class CryptoServiceRandoms : IRandomImpl
	{
		public int Next(int max) { return RandomNumberGenerator.GetInt32(max == int.MaxValue ? max : max + 1); }

		public bool NextBool() { return NextDouble() >= 0.5; }

		public void NextBytes(byte[] b) { RandomNumberGenerator.Fill(b); }

		public double NextDouble()
		{
			Span<byte> bytes = stackalloc byte[8];
			RandomNumberGenerator.Fill(bytes);
			return (BitConverter.ToUInt64(bytes) >> 11) * (1.0 / (1UL << 53));
		}
	}
}

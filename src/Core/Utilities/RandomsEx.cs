/*
 * Supplies random numbers through one shared generator and repeatable values from a fixed table.
 * The static constructor picks the IRandomImpl instance once, and every Next* call forwards to it.
 * The periodic methods use no generator: they index _KnownSequence by seed plus sequence, so the
 * same pair always returns the same value. SystemRandoms is a separate IRandomImpl over
 * System.Random that locks the instance around each call, since System.Random must not be used
 * from several threads without synchronisation, and its Next passes max + 1 so max itself can be
 * returned.
 */
using System;
using Microsoft.Xna.Framework.Input;
namespace BELRIRA.Core.Utilities {
	// Provides random numbers from a shared generator instance.
	internal static class Randoms {
		// Shared RNG singleton instance.
		private static readonly IRandomImpl _Random;
		// Fixed sequence used by the periodic functions.
		private static readonly byte[] _KnownSequence = {
			97, 78, 243, 68, 14, 125, 200, 189, 47, 187, 100, 207, 218, 85, 67, 252, 184, 89, 180, 51,
			239, 232, 41, 20, 241, 105, 115, 22, 33, 140, 2, 137, 132, 0, 165, 127, 16, 65, 17, 177,
			101, 251, 199, 118, 198, 216, 134, 19, 192, 82, 44, 109, 121, 123, 234, 119, 3, 49, 112, 55,
			158, 128, 212, 71, 233, 58, 230, 12, 190, 103, 248, 29, 222, 205, 56, 169, 153, 21, 57, 88,
			117, 59, 79, 152, 129, 99, 154, 146, 242, 183, 219, 254, 224, 81, 98, 204, 203, 113, 181, 6,
			250, 70, 25, 178, 114, 53, 253, 73, 52, 34, 15, 214, 36, 111, 155, 130, 255, 80, 227, 40,
			84, 228, 122, 54, 173, 18, 93, 188, 208, 221, 48, 50, 170, 185, 197, 141, 135, 195, 39, 166,
			145, 92, 191, 209, 201, 138, 168, 136, 5, 159, 75, 37, 172, 96, 77, 176, 91, 144, 237, 8,
			30, 217, 60, 142, 126, 94, 215, 64, 179, 186, 164, 133, 238, 156, 42, 106, 151, 171, 46, 32,
			149, 194, 87, 102, 160, 66, 104, 45, 7, 202, 69, 116, 245, 61, 11, 147, 131, 246, 63, 110,
			175, 150, 210, 211, 235, 247, 83, 206, 244, 226, 1, 43, 90, 9, 174, 229, 35, 62, 161, 108,
			162, 148, 23, 143, 213, 220, 24, 4, 76, 240, 223, 182, 38, 157, 167, 74, 124, 27, 196, 26,
			236, 193, 28, 95, 10, 120, 249, 13, 31, 139, 107, 163, 225, 72, 231, 86
		};
		// Periodic increment values.
		public static readonly byte[] PeriodicIncrements = { 1, 3, 5, 7, 11, 13, 17, 19 };
		// Initialize
		static Randoms() {
			_Random = new CryptoServiceRandoms();
			// When the chosen generator implements IHardwareRNG and reports no support, it is
			// replaced, so IsHardwareRNG and Type describe whatever instance remains.
			if (_Random is IHardwareRNG gen) {
				if (!gen.IsSupported()) {
					_Random = new CryptoServiceRandoms();
				}
			}
		}
		/// <summary>
		/// Returns true if the singleton instance is a hardware RNG implementation.
		/// </summary>
		public static bool IsHardwareRNG => _Random is IHardwareRNG;
		/// <summary>
		/// Gets the type and implementation behind the singleton instance.
		/// </summary>
		public static Type Type => _Random.GetType();
		/// <summary>
		/// Generates a random integer from a minimum and maximum range.
		/// </summary>
		public static int NextInt(int min, int max) { return min + _Random.Next(max - min); }
		/// <summary>
		/// Generates a random integer from 0 to a maximum value.
		/// </summary>
		public static int Next(int max) { return _Random.Next(max); }
		/// <summary>
		/// Generates a random boolean (true/false).
		/// </summary>
		public static bool NextBool() { return _Random.NextBool(); }
		/// <summary>
		/// Fills the specified byte[] with random bytes.
		/// </summary>
		public static void NextBytes(byte[] b) { _Random.NextBytes(b); }
		/// <summary>
		/// Generates a random floating-point number from 0.0f to 1.0f.
		/// </summary>
		public static float NextFloat() { return (float)_Random.NextDouble(); }
		/// <summary>
		/// Generates a random double-precision floating-point number from 0.0 to 1.0.
		/// </summary>
		public static double NextDouble() { return _Random.NextDouble(); }
		/// <summary>
		/// Periodically grab INT #'s from a large buffer
		/// </summary>
		public static int NextPeriodicInt(int low, int high, int seed, int sequence) {
			// The index wraps at 256, so seed 250 with sequence 10 reads entry 4; C# % keeps the
			// sign, so a negative sum, including one from int overflow, gives a negative index and
			// throws.
			var value = (seed + sequence) % 256;
			// Dividing by 255 maps an entry of 0 to 0.0 and 255 to 1.0, so the result spans low
			// through high inclusive.
			var percent = _KnownSequence[value] / 255.0f;
			// For low 10 and high 20, an entry of 51 gives 0.2, then 2, then 12; Math.Round rounds
			// halves to even by default.
			return low + (int)Math.Round((high - low) * percent);
		}
		/// <summary>
		/// Periodically grab FLOAT #'s from a large buffer
		/// </summary>
		public static float NextPeriodicFloat(int seed, int sequence) {
			// Uses the same index as NextPeriodicInt, so one seed and sequence give matching int
			// and float values.
			var value = (seed + sequence) % 256;
			return _KnownSequence[value] / 255.0f;
		}
	}
	// System.Random dependent RNG
	public sealed class SystemRandoms : IRandomImpl {
		// Entropy source
		private Random _Random = new Random();
		// Provides random # from 0 to N.
		public int Next(int max) { int v; lock(_Random) { v = _Random.Next(max + 1); }; return v; }
		// Provides random boolean
		public bool NextBool() { return NextDouble() >= 0.5; }
		// Provives random bytes
		public void NextBytes(byte[] b) { lock(_Random) { _Random.NextBytes(b); } }
		// Provides random double from 0.0 to 1.0
		public double NextDouble() { double v; lock(_Random) { v = _Random.NextDouble(); }; return v; }
	}
}

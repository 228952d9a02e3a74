/*
 * Reinterprets the bits of a float as a uint and back, so a float travels through readers and
 * writers that only carry integers (achievement played time, speed-run and game time in packets).
 */
using System;

namespace BELRIRA.Core.Extensions
{
	internal static class FloatEx
	{
		internal static float ConvertToFloat(this uint value) => BitConverter.UInt32BitsToSingle(value);

		internal static uint ConvertToUInt(this float value) => BitConverter.SingleToUInt32Bits(value);
	}
}

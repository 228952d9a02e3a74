/*
 * Extensions on int: a numbered string from the localization table (the same lookup as
 * Localized.Get, so a miss behaves the same) and the count of set bits of a flag field.
 */
using System.Numerics;

namespace BELRIRA.Core.Extensions
{
	internal static class IntEx
	{
		internal static Localized AsLocString(this int index) => Localized.Get(index);

		internal static int NumberOfSetBits(this int value) => BitOperations.PopCount((uint)value);
	}
}

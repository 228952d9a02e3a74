/*
 * Integer helpers for layout: BoundInt keeps a value within a range (the lower bound wins when the
 * range is empty, so a size never goes below it); RoundIntUp divides, rounding up (the offset that
 * centres one size in another).
 */
using System;

namespace BELRIRA.Core.Utilities
{
	internal static class MathUtility
	{
		internal static int BoundInt(int value, int min, int max) => Math.Max(min, Math.Min(value, max));

		internal static int RoundIntUp(int value, int divisor) => (int)Math.Ceiling(value / (double)divisor);
	}
}

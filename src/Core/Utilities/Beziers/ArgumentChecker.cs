/*
 * Guards a curve parameter t by throwing an ArgumentException when it falls outside a range, which
 * is 0 to 1 by default.
 */
using System;

namespace BELRIRA.Core.Utilities.Beziers
{
	/// <summary>
	/// Several support methods to ensure that method parameters are valid.
	/// </summary>
	public static class ArgumentChecker
	{
		/// <summary>
		/// Ensures a given value of t is within the default range of 0 to 1 or within the range specified.
		/// Throws an <see cref="ArgumentException"/> if the value does not fall within the given range.
		/// </summary>
		/// <param name="t">The percentage along a curve at which a point exists.</param>
		/// <param name="startTime">The starting time in the range of t. Defaults to 0.</param>
		/// <param name="endTime">The end time in the range of t. Defaults to 1.</param>
		/// <exception cref="ArgumentException">Thrown when the value of t is not within the range provided.</exception>
		public static void CheckT(float t, float startTime = 0, float endTime = 1)
		{
			// Both bounds are inclusive. With the defaults, t = 0 and t = 1 pass and t = 1.01
			// throws. The message shows t and both bounds.
			if (t < startTime || t > endTime)
			{
				throw new ArgumentException(string.Format("{0} is not a valid value for t. Must be between {1} and {2}.", t, startTime, endTime));
			}
		}
	}
}

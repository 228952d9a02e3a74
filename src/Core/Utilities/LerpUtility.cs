/*
 * Eases a float from a start value to a target value over a time span, and holds at the target
 * once the span has passed.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Utilities
{
	internal static class LerpUtility
	{
		/// <summary>
		/// Returns a linear interpolation between start and target value.
		/// Will return target value if the render time has passed the duration.
		/// </summary>
		/// <param name="startTime">Time the lerps started</param>
		/// <param name="nowTime">Now time</param>
		/// <param name="duration">Duration of the lerp</param>
		/// <param name="startValue">Where the lerp begins</param>
		/// <param name="targetValue">Where the lerp ends</param>
		internal static float Lerp(
			double startTime,
			double nowTime,
			float duration,
			float startValue,
			float targetValue)
		{
			// normalized time
			float t = (float)(nowTime - startTime) / duration;

			// Example: startTime 10, nowTime 10.5, duration 2 gives t = 0.25, so 0 to 100 yields
			// 25. At t exactly 1 MathHelper.Lerp already returns the target, and a nowTime earlier
			// than startTime gives a negative t.
			if(t > 1)
			{
				// the lerp is complete, so snap to the target
				startValue = targetValue;
			}
			else
			{
				startValue = MathHelper.Lerp(startValue, targetValue, t);
			}

			return startValue;
		}
	}
}

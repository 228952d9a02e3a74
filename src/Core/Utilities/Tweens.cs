/*
 * Easing curves that map a time and a period to a factor. The GameTime_ variants take their time
 * from CoreBusServices.TotalSeconds modulo the period, which makes them repeat forever.
 */
namespace BELRIRA.Core.Utilities
{
	/// <summary>
	/// https://en.wikipedia.org/wiki/Ease_(animation)
	/// </summary>
	public class Tweens
	{
		internal static float GameTime_LinearInOut(float period)
		{
			float elapsed = (float)(CoreBusServices.TotalSeconds % period);
			float half = period / 2;
			// This gives a triangle wave that runs 1 to 0 to 1 over each period. For period 2,
			// elapsed 0 gives 1, elapsed 1 gives 0, and elapsed 1.5 gives 0.5.
			return System.Math.Abs(half - elapsed) / half;
		}

		internal static float GameTime_QuadraticIn(float period)
		{
			// f = t^2
			float n = GameTime_LinearInOut(period);
			return n * n;
		}

		internal static float GameTime_QuadraticOut(float period)
		{
			// f = 1 - t^2
			float n = GameTime_LinearInOut(period);
			return 1.0f - n * n;
		}

		/// <summary>
		/// Returns number between 0 and 1 based on the time value.
		/// </summary>
		internal static float Linear(float time, float period)
		{
			// The result is not clamped. Time beyond the period gives more than 1, and a negative
			// time is made positive.
			return System.Math.Abs(time / period);
		}

		/// <summary>
		/// f = t^2
		/// </summary>
		internal static float QuadraticIn(float time, float period)
		{
			float n = time / period;
			return n * n;
		}

		/// <summary>
		/// f = -t * (t - 2)
		/// </summary>
		internal static float QuadraticOut(float time, float period)
		{
			float n = time / period;
			// At n = 0.5 this gives 0.75, and at n = 1 it gives 1.
			return (-1f) * n * (n - 2);
		}

		/// <summary>
		/// f = t^3
		/// </summary>
		internal static float CubicIn(float time, float period)
		{
			float n = time / period;
			return n * n * n;
		}

		/// <summary>
		/// f = (t - 1)^3 + 1
		/// </summary>
		internal static float CubicOut(float time, float period)
		{
			float n = (time / period) - 1;
			return n * n * n + 1;
		}

		internal static float CubicInOut(float time, float period)
		{
			// f = 0.5 * t^3
			float n = time / (period / 2);
			// The curve switches halves at half the period. For period 2, time 0.5 gives 0.5 *
			// 0.125 = 0.0625, and time 1.5 gives n = -0.5, so 0.5 * (-0.125 + 2) = 0.9375.
			if (n < 1)
			{
				return 0.5f * n * n * n;
			}
			else
			{
				// f = 0.5 * ((t - 2)^3 + 2)
				n -= 2;
				return 0.5f * (n * n * n + 2);
			}
		}
	}
}

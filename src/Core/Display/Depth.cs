using Microsoft.Xna.Framework;


namespace BELRIRA.Core.Display
{
	/// <summary>
	/// A specialized Z index class for depth manipulation.
	/// </summary>
	public class Depth
	{
		#region Fields

		private static Vector3 s_ZOffset = Vector3.Zero;

		#endregion

		#region Properties

		internal static Vector3 NextZ
		{
			get
			{
				s_ZOffset.Z += 0.1f;
				return s_ZOffset;
			}
		}

		#endregion

		/// <summary>
		/// Sets the current Z value.
		/// </summary>
		/// <param name="value">A Z value.</param>
		internal static void SetCurrent(float value)
		{
			s_ZOffset.Z = value;
		}

		/// <summary>
		/// Increments the current Z value by 1000.
		/// </summary>
		internal static void IncrementBy1000()
		{
			s_ZOffset.Z += 1000f;
		}

		/// <summary>
		/// Resets the current Z value (i.e. the forward Z buffer)
		/// back to zero.
		/// </summary>
		internal static void ResetZ()
		{
			s_ZOffset = Vector3.Zero;
		}
	}
}

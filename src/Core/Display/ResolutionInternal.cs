/*
 * Keeps the legacy and hi-res internal sizes, picks one by the hi-res setting, and gives the input
 * scale from the output viewport to that size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	internal static class ResolutionInternal
	{
		#region Internal game resolution (upscaled to fit output at own AR, then stretched to fit output AR)
		
		internal static Point SizeLegacy { get; private set; } = new Point(320, 200);
		internal static Point SizeHiRes { get; set; } = new Point(480, 360);
		internal static float AspectRatio => 4f / 3f; // 480x360 is 4:3

		internal static Point Current => Settings.IsHiResMode ? SizeHiRes : SizeLegacy;

		/// <summary>
		/// Equals Current divided by the viewport on each axis: a 1440x1080 viewport at 480x360
		/// gives 1/3 each.
		/// </summary>
		internal static Vector2 ScaleFactorInput => new Vector2(1f/((float)ResolutionOutput.SizeViewport.X/(float)Current.X), 1f/((float)ResolutionOutput.SizeViewport.Y/(float)Current.Y));

		internal static void Reset()
		{
			SizeLegacy = new Point(320, 200);
			SizeHiRes = new Point(480, 360);
		}

		#endregion
	}
}

/*
 * A filled rectangle with an edge, the panel most windows and views are built from. Each frame it
 * fills its area with HueFill, then draws the edge in HueEdge through DrawRectBorder, so
 * BevelAmount follows AControl's rules (0 a plain outline, 1 to 3 a raised bevel, negative a sunken
 * one, 128 added for a black outline), and then its children. A frame normally draws at its own
 * screen position; with CustomLocalCoordinates it draws at the position its parent hands to Draw,
 * for parents that place their children somewhere else than their Position (a scrolled list).
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Controls
{
	internal class Frame : AControl
	{
		internal Color HueEdge { get; set; }
		internal Color HueFill { get; set; }
		internal int BevelAmount { get; set; }
		internal bool DrawEdge { get; set; } = true;
		internal bool CustomLocalCoordinates { get; set; }

		/// <summary>
		/// A null hue takes the default window edge or background.
		/// </summary>
		internal Frame(int width, int height, Color? hueEdge = null, Color? hueFill = null)
		{
			Size = new Point(width, height);
			HueEdge = hueEdge ?? HueDefaultEdge;
			HueFill = hueFill ?? HueDefaultBackground;
		}

		internal Frame(Point size, Color hueEdge, Color hueFill)
			: this(size.X, size.Y, hueEdge, hueFill)
		{
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			// The drawing helpers add the screen position, so a custom position is given to them as
			// its offset from that.
			Rectangle area = CustomLocalCoordinates
				? new Rectangle(position.X - ScreenX, position.Y - ScreenY, Width, Height)
				: new Rectangle(0, 0, Width, Height);

			if (HueFill.A > 0)
				DrawRectFilled(batch, area, HueFill);

			if (DrawEdge && HueEdge.A > 0)
				DrawRectBorder(batch, area, HueEdge, BevelAmount);

			base.Draw(batch, position, totalSeconds);
		}
	}
}

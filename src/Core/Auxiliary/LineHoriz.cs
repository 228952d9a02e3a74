/*
 * A horizontal rule: a one-pixel line of the given hue and width, used to divide a screen's
 * sections.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI;

namespace BELRIRA.Core.Auxiliary
{
	internal class LineHoriz : AControl
	{
		private readonly Color _Hue;

		internal LineHoriz(Color hue, int width)
		{
			_Hue = hue;
			Size = new Point(width, 1);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			DrawLineHoriz(batch, Point.Zero, Width, _Hue);
			base.Draw(batch, position, totalSeconds);
		}
	}
}

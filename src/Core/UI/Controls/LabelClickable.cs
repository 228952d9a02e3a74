/*
 * A label that takes the mouse: a left click runs the handler given to the constructor (the
 * clicked label is its argument, so a list of them can tell its entries apart by ID), and the
 * label's area is highlighted while the mouse is over it.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Controls
{
	internal class LabelClickable : Label
	{
		internal override bool HandlesMouseInput => true;

		internal LabelClickable(int width, int height, string caption, bool collapse, ControlEventHandler onClick)
			: base(width, height, caption, collapse)
		{
			SubscribeToMouseClickLMB(onClick);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (IsInitialized && IsMouseOver)
				DrawRectFilled(batch, new Rectangle(position.X, position.Y, Width, Height), HueDefaultSelected, false);

			base.Draw(batch, position, totalSeconds);
		}
	}
}

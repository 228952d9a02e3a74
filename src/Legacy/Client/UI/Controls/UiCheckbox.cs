/*
 * The game's checkbox. Made with captions for the two states it is a switch: a bevelled block,
 * green while true and grey while false, with the current state's caption in it (Yes and No, On
 * and Off). Made without captions it is a box that shows a mark while checked.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class UiCheckbox : Checkbox
	{
		private readonly RenderedText _CaptionTrue;
		private readonly RenderedText _CaptionFalse;

		internal UiCheckbox(int width, int height, bool value = false, string captionTrue = null, string captionFalse = null)
			: base(width, height, value)
		{
			if (captionTrue != null)
				_CaptionTrue = new RenderedText(Html.Build(Html.SpanDefaultEee, captionTrue), width, true);
			if (captionFalse != null)
				_CaptionFalse = new RenderedText(Html.Build(Html.SpanDefaultEee, captionFalse), width, true);
		}

		protected override void DrawBox(IUIDisplayBatch batch, Point position)
		{
			var area = new Rectangle(0, 0, Width, Height);
			RenderedText caption = Value ? _CaptionTrue : _CaptionFalse;
			if (_CaptionTrue != null || _CaptionFalse != null)
			{
				DrawRectFilled(batch, area, Value ? Colors.RangerGreen : Colors.GreyMedium);
				DrawRectBorder(batch, area, Value ? Colors.RangerGreen : Colors.GreyMedium, CONST_BEVEL_BLACK_EDGE + (Value ? -1 : 1));
				if (caption != null)
				{
					var at = new Point(position.X + (Width - caption.Width) / 2, position.Y + (Height - caption.Height) / 2);
					caption.Draw(batch, new Point(at.X - 1, at.Y + 1), HueShadow);
					caption.Draw(batch, at);
				}
			}
			else
			{
				DrawRectFilled(batch, area, Colors.WhiteOff);
				DrawRectBorder(batch, area, Colors.GreyLighter, CONST_BEVEL_BLACK_EDGE - 1);
				if (Value)
					DrawRectFilled(batch, new Rectangle(Width / 2 - Height / 4 - 1, Height / 4, Height / 2 + 2, Height / 2), Colors.EdgeBlack);
			}
		}
	}
}

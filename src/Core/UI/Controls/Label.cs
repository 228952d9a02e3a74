/*
 * A piece of Html.Build markup laid out at the label's width. Setting Caption renders it again
 * (RenderedText, collapsed to its widest line when collapse is set, and the label with it: the
 * width given is then the most it takes); the label never gets shorter than the rendered text, so a label made with height 0 takes the height of its text. Draw puts the
 * text at the position the parent hands in, with a one-pixel shadow down and to the left when
 * DrawTextShadow is set.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Core.UI.Controls
{
	internal class Label : AControl
	{
		private readonly bool _Collapse;
		private readonly int _MaxWidth;
		private string _Caption;
		private RenderedText _Rendered;

		internal bool DrawTextShadow { get; set; }

		internal Label(int width, int height, string caption = null, bool collapse = false)
		{
			Size = new Point(width, height);
			_Collapse = collapse;
			_MaxWidth = width;
			Caption = caption;
		}

		internal string Caption
		{
			get => _Caption;
			set
			{
				_Caption = value ?? string.Empty;
				_Rendered = new RenderedText(_Caption, _MaxWidth, _Collapse);
				if (_Collapse)
					Width = _Rendered.Width;
				if (_Rendered.Height > Height)
					Height = _Rendered.Height;
			}
		}

		/// <summary>
		/// Returns this, so the call can end a constructor expression.
		/// </summary>
		internal Label SetDrawTextShadow(bool drawTextShadow = true)
		{
			DrawTextShadow = drawTextShadow;
			return this;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			if (DrawTextShadow)
				_Rendered.Draw(batch, new Point(position.X - 1, position.Y + 1), HueShadow);
			_Rendered.Draw(batch, position);

			base.Draw(batch, position, totalSeconds);
		}
	}
}

/*
 * A push button: a filled, bevelled rectangle with a caption (Html.Build markup) centred in it.
 * It takes the mouse; a left click runs the handler given to the constructor and any handler
 * subscribed later, through AControl's click events. While the left button is held on it, the
 * bevel is drawn sunken and the caption one pixel lower; a disabled button draws its caption
 * dimmed and, being disabled, gets no input.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Core.UI.Controls
{
	internal class Button : AControl
	{
		private string _Caption;
		private RenderedText _Rendered;

		internal Color HueEdge { get; set; } = HueDefaultEdge;
		internal Color HueFill { get; set; } = HueDefaultForeground;
		internal int BevelAmount { get; set; } = 1;

		internal override bool HandlesMouseInput => true;

		internal Button(int width, int height, string caption = null, ControlEventHandler onClick = null)
		{
			Size = new Point(width, height);
			Caption = caption;
			SubscribeToMouseClickLMB(onClick);
		}

		internal string Caption
		{
			get => _Caption;
			set
			{
				_Caption = value ?? string.Empty;
				_Rendered = new RenderedText(_Caption, Width, true);
			}
		}

		protected bool IsPressed => IsMouseDown(MouseButton.Left);

		/// <summary>
		/// The fill drawn this frame; kinds of button light it up under the mouse.
		/// </summary>
		protected virtual Color CurrentHueFill => HueFill;

		/// <summary>
		/// False draws the edge open at the bottom, as a tab sitting on what is below it.
		/// </summary>
		protected virtual bool DrawBottomEdge => true;

		/// <summary>
		/// The sunken form of a bevel amount keeps a black edge the raised one has: 129 (a one-ring
		/// bevel in a black edge) becomes 127, 1 becomes -1.
		/// </summary>
		private int PressedBevel => BevelAmount > 64 ? 2 * CONST_BEVEL_BLACK_EDGE - BevelAmount : -BevelAmount;

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			var area = new Rectangle(0, 0, Width, Height);
			DrawRectFilled(batch, area, CurrentHueFill);
			DrawRectBorder(batch, area, HueEdge, IsPressed ? PressedBevel : BevelAmount, !DrawBottomEdge);

			if (_Rendered.Length > 0)
			{
				var at = new Point(
					position.X + (Width - _Rendered.Width) / 2,
					position.Y + (Height - _Rendered.Height) / 2 + (IsPressed ? 1 : 0));
				DrawCaption(batch, _Rendered, at);
			}

			base.Draw(batch, position, totalSeconds);
		}

		protected virtual void DrawCaption(IUIDisplayBatch batch, RenderedText caption, Point at)
		{
			caption.Draw(batch, at, IsEnabled ? (Color?)null : Color.Gray);
		}
	}
}

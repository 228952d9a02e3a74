/*
 * A dialog window: a WindowEx (title bar with the caption) whose children are placed in its
 * content area, the part below the title bar inside a 2-pixel border, so ChildAdd(0, 0, c) puts c
 * at the content area's top left. AddTitleBarClose puts a close button on the title bar that
 * closes the window and then tells the caller.
 */
using System;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Controls
{
	internal class Window : WindowEx
	{
		private Button _BtnClose;

		internal Window(int w, int h, string caption, Action onCloseByTitleBarButton = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
			: base(caption, w, h, null, hueEdge, hueFill, captionHue)
		{
			AddTitleBarClose(onCloseByTitleBarButton);
		}

		/// <summary>
		/// In the window's coordinates.
		/// </summary>
		internal Rectangle ContentArea => new Rectangle(2, _NextChildAt, Width - 4, Height - _NextChildAt - 2);

		public override T ChildAdd<T>(T control) => ChildAdd(0, 0, control);

		public override T ChildAdd<T>(int x, int y, T control) => base.ChildAdd(ContentArea.X + x, ContentArea.Y + y, control);

		/// <summary>
		/// Replaces any close button; a null handler leaves the window without one.
		/// </summary>
		internal void AddTitleBarClose(Action onCloseByTitleBarButton)
		{
			_BtnClose?.Dispose();
			_BtnClose = null;
			if (onCloseByTitleBarButton == null) return;

			_BtnClose = base.ChildAdd(Width - 14, 2, new Button(11, 10, "x", c =>
			{
				Dispose();
				onCloseByTitleBarButton();
			}));
		}
	}
}

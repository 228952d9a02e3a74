/*
 * Frame with a caption label in a title bar and an optional minimize button. Minimizing shrinks
 * the height to 14 and restoring puts back the saved height. Each toggle calls the virtual
 * OnMinimizeRestore hook for subclasses first, then the external callback.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	internal class WindowEx : Frame
	{
		internal readonly string Caption;
		/// <summary>
		/// Y offset where subclasses place their content, just below the title bar.
		/// </summary>
		protected int _NextChildAt;
		protected int _RestoreHeight;

		protected bool IsMinimized { get; private set; }

		readonly System.Action<AControl> _OnMinimizeRestore;

		/// <summary>
		/// A title bar 14 pixels tall shows the caption; children go below it, from _NextChildAt.
		/// The minimize button is made only when someone listens to it.
		/// </summary>
		internal WindowEx(string caption, int w, int h, System.Action<AControl> onMinimizeRestore = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
			: base(w, h, hueEdge, hueFill)
		{
			Caption = caption;
			_OnMinimizeRestore = onMinimizeRestore;
			_NextChildAt = 14;
			// The label is w - 20 wide, which leaves room for the minimize button at x = w - 14.
			base.ChildAdd(3, 2, new Label(w - 20, 10, Html.Build(Html.Span(captionHue ?? HueDefaultFontColor), caption)));
			if (onMinimizeRestore != null)
				base.ChildAdd(w - 14, 2, new Button(11, 10, "_", BtnMinimize_OnClick));
		}

		internal override bool WillExpandToFitContents => false;
		internal override bool HandlesMouseInput => true;

		/// <summary>
		/// _RestoreHeight is saved only when minimizing. The subclass hook runs before the outside
		/// callback, so content is already hidden or shown when listeners see the window.
		/// </summary>
		private void BtnMinimize_OnClick(AControl c)
		{
			IsMinimized = !IsMinimized;
			if (IsMinimized)
			{
				_RestoreHeight = Height;
				Height = 14;
			}
			else
				Height = _RestoreHeight;
			OnMinimizeRestore(IsMinimized);
			_OnMinimizeRestore?.Invoke(this);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			base.Draw(batch, position, totalSeconds);
		}

		protected virtual void OnMinimizeRestore(bool isMinimized)
		{
		}
	}
}
